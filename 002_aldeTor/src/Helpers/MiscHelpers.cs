/*
 * Groups small generic helpers: array filling, in-place shuffles, clamped or wrapping integer
 * stepping, linear blends, and radian angle math that takes the shorter way around the circle. The
 * three angle methods share one step: if a and b are pi or more apart, 2pi is subtracted from the
 * larger so their gap falls below pi. LinearInterpolator moves current_val from a start value to
 * an end value as Loop receives time deltas. LinearMapping clamps an input range onto an output
 * range.
 */
using System;
using System.Collections.Generic;
using Sce.PlayStation.Core;
using aldeTor.Mathematics;

namespace aldeTor.Helpers
{
	public class ArrayHelpers
	{
		/// <summary>
		/// The new() constraint lets each slot get its own fresh instance instead of the default
		/// value.
		/// </summary>
		public static T[] InitializeArray<T>(int length) where T : new()
		{
			T[] array = new T[length];
			for (int i = 0; i < length; ++i)
			{
				array[i] = new T();
			}
			return array;
		}

		/// <summary>
		/// For reference types every slot ends up sharing the one object passed in.
		/// </summary>
		public static void PopulateArray<T>(T[] arr, T value)
		{
			for (int i = 0; i < arr.Length; i++)
			{
				arr[i] = value;
			}
		}

		// shuffle elements in an array
		public static void ShuffleArray<T>(T[] array)
		{
			// A new generator is created on every call of this overload.
			RandomNumberGenerator rand = new RandomNumberGenerator();
			ShuffleArray(array, rand);
		}

		public static void ShuffleArray<T>(T[] array, RandomNumberGenerator rand)
		{
			if (array != null)
			{
				ShuffleSubArray(array, rand, 0, array.GetLength(0));
			}
		}

		public static void ShuffleSubArray<T>(T[] array, RandomNumberGenerator rand, int start, int count)
		{
			// Zero or one element needs no shuffling.
			if (count <= 1)
			{
				return;
			}

			int end = start + count;
			for (int i = start; i < end; ++i)
			{
				// exchange a random element [i,maxval) with element i
				int j = rand.RandSmall(i, end);

				T tmp = array[i];
				array[i] = array[j];
				array[j] = tmp;
			}
		}

		public static void ShuffleArray<T>(T[] array, Random rand)
		{
			// Next(i, arrlen) picks from i up to arrlen - 1, so each position swaps only with
			// itself or a later one.
			int arrlen = array.GetLength(0);
			for (int i = 0; i < arrlen; i++)
			{
				// exchange a random element [i,maxval) with element i
				int j = rand.Next(i, arrlen);
				T tmp = array[i];
				array[i] = array[j];
				array[j] = tmp;
			}
		}
	}

	public class ListHelpers
	{
		public static void ShuffleList<T>(List<T> list, RandomNumberGenerator rand)
		{
			int listlen = list.Count;
			for (int i = 0; i < listlen; i++)
			{
				// exchange a random element [i,maxval) with element i
				int j = rand.RandSmall(i, listlen);
				T tmp = list[i];
				list[i] = list[j];
				list[j] = tmp;
			}
		}
	}

	public class MathHelpers
	{
		public const float PI = 3.141592653589793238f;             // pi
		public const float PI_x_2 = 6.2831855f;                    // pi * 2
		public const float PI_OVER_2 = 1.5707964f;              // pi / 2
		public const float PI_OVER_4 = 0.7853982f;               // pi / 4
		public const float PI_OVER_2_x_3 = 4.7123888806045155503f;   // 3pi / 2
		public const float PI_OVER_4_x_3 = 2.3561945f;           // 3pi / 4

		// returns a val in min <= . <= max
		public static int StepThruRange(int current_val, int step, int min, int max, bool loop = false)
		{
			int newval = current_val + step;

			if (!loop)
			{
				newval = Math.Min(max, newval);
				newval = Math.Max(min, newval);
			}
			else
			{
				// range + 1 is the number of allowed values, and wrapping is modulo that count.
				int range = max - min;

				if (newval > max)
				{
					// Example: min 0, max 3, newval 5 gives 0 + 5 % 4 = 1.
					newval = min + ((newval - min) % (range + 1));
				}
			
				if (newval < min)
				{
					// Wraps from the top, e.g. min 0, max 3, value -1 gives 3 - 0 % 4 = 3.
					newval = max - ((min - newval - 1) % (range + 1));
				}
			}
			return newval;
		}

		public static float LinearInterp(float a, float b, float blend)
		{
			blend = Math.Max(blend, 0.0f);
			blend = Math.Min(blend, 1.0f);

			float newval = ((a * (1.0f - blend)) + (b * blend));

			return newval;
		}

		public static float LinearInterpAngle(float a, float b, float blend)
		{
			blend = Math.Max(blend, 0.0f);
			blend = Math.Min(blend, 1.0f);

			// Example: a = 0.1, b = 6.0 shifts b to about -0.283, and blend 0.5 gives about -0.09,
			// which the loops below wrap to about 6.19.
			if (a < b)
			{
				if ((b - a) >= MathHelpers.PI)
				{
					b -= MathHelpers.PI_x_2;
				}
			}
			else
			{
				if ((a - b) >= MathHelpers.PI)
				{
					a -= MathHelpers.PI_x_2;
				}
			}

			float newangle = ((a * (1.0f - blend)) + (b * blend));
			// The shift can leave the blend negative, and these loops bring it back into 0..2pi.
			while (newangle > MathHelpers.PI_x_2)
			{
				newangle -= MathHelpers.PI_x_2;
			}
			while (newangle < 0)
			{
				newangle += MathHelpers.PI_x_2;
			}

			return newangle;
		}

		public static float StepTowardAngle(float a, float b, float adist)
		{
			if (a < b)
			{
				if ((b - a) >= MathHelpers.PI)
				{
					b -= MathHelpers.PI_x_2;
				}
			}
			else
			{
				if ((a - b) >= MathHelpers.PI)
				{
					a -= MathHelpers.PI_x_2;
				}
			}

			// new angle
			float newangle;

			// dont step beyond angle
			float diff = Math.Abs(a - b);
			// Capping adist at the remaining gap makes the step land exactly on b rather than
			// overshoot it.
			if (adist > diff)
			{
				adist = diff;
			}

			// Direction uses the shifted values: a = 6.0, b = 0.2 turns a into about -0.283, so
			// the step is positive and crosses zero.
			if (b < a)
			{
				newangle = a - adist;
			}
			else
			{
				newangle = a + adist;
			}

			// wrap
			while (newangle > MathHelpers.PI_x_2)
			{
				newangle -= MathHelpers.PI_x_2;
			}
			while (newangle < 0)
			{
				newangle += MathHelpers.PI_x_2;
			}

			return newangle;
		}

		public static float GetAngleDist(float a, float b)
		{
			if (a < b)
			{
				if ((b - a) >= MathHelpers.PI)
				{
					b -= MathHelpers.PI_x_2;
				}
			}
			else
			{
				if ((a - b) >= MathHelpers.PI)
				{
					a -= MathHelpers.PI_x_2;
				}
			}

			// For inputs within 0..2pi this is the shorter arc, between 0 and pi.
			float d = Math.Abs(a - b);

			return d;
		}
	}

	public class LinearInterpolator
	{
		public float current_val;

		float start_val;
		float end_val;
		/// <summary>
		/// Capped at blend_time once reached, so later Loop calls keep current_val at end_val.
		/// </summary>
		uint elapsed_time;
		uint blend_time;

		public void Initialize(float start_val, float end_val, uint blend_time)
		{
			this.start_val = start_val;
			this.end_val = end_val;
			this.elapsed_time = 0;
			this.blend_time = blend_time;

			// Loop(0) sets current_val to start_val at once, or straight to end_val when
			// blend_time is 0.
			this.Loop(0);
		}

		public void Loop(uint time_delta)
		{
			this.elapsed_time += time_delta;

			if (this.elapsed_time >= this.blend_time)
			{
				this.current_val = this.end_val;
				this.elapsed_time = this.blend_time;
			}
			else
			{
				// Example: start 10, end 20, blend_time 400, elapsed 100 gives blend 0.25 and
				// current_val 12.5.
				float blend = (float)elapsed_time / (float)blend_time;
				this.current_val = MathHelpers.LinearInterp(this.start_val, this.end_val, blend);
			}
		}
	};

	public class LinearMapping
	{
		public float input_max;
		public float input_min;
		public float output_max;
		public float output_min;

		public LinearMapping()
		{
			input_max = 1.0f;
			input_min = 0.0f;
			output_max = 1.0f;
			output_min = 0.0f;
		}

		public void Set(LinearMapping src)
		{
			input_min = src.input_min;
			input_max = src.input_max;
			output_min = src.output_min;
			output_max = src.output_max;
		}

		public float GetOutputVal(float input_val)
		{
			// Example: inputs 0..10 mapped to outputs 100..200 take 2.5 to blend 0.25 and output
			// 125. Inputs outside the range clamp to the output ends.
			float blend = ((input_val - input_min) / (input_max - input_min));
				blend = Math.Max(0.0f, blend);
				blend = Math.Min(blend, 1.0f);

			float output_val = (output_max * blend) + ((1.0f - blend) * output_min);

			return output_val;
		}
	};
}
