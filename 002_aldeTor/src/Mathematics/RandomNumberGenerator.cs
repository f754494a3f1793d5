using aldeTor;
using System;

namespace aldeTor.Mathematics
{
   /* RandomNumberGenerator - Rand functions */
   public class RandomNumberGenerator
   {
      private Random rand;


      // constructor
      public RandomNumberGenerator()
      {
         this.rand = new Random();
      }


      // sets the seed
      public void SetSeed(int seed)
      {
         // A seeded generator makes the following sequence repeat for the same seed.
         this.rand = new Random(seed);
      }

      // returns a random number
      public int Rand()
      {
         int num = this.rand.Next();
         return num;
      }

      // returns a number in a range
      public int Rand(int min, int max)
      {
         int num = this.rand.Next(min, max);
         return num;
      }

      // returns a number in a range
      public float Rand(float min, float max)
      {
         // i is 0..9999, so the result steps by (max-min)/10000 and never reaches max. For example
         // 0..2 gives at most 1.9998.
         int i = this.Rand(0, 10000);
         float decimize = (float)i/10000.0f;
         float num = min + decimize*(max-min);
         return num;
      }

      // 50/50
      public bool CoinFlip()
      {
         if(Rand(0, 10000) < 5000)
            return true;
         return false;
      }

      // spins the wheel of fortune, where true_if_less_than is usually a small number compared to max
      public bool CoinFlipWeighted(int max, int true_if_less_than)
      {
         if(Rand(0, max) < true_if_less_than)
            return true;
         return false;
      }

      // returns a number in a range, drawn from a scaled-up range
      public int RandSmall(int min, int max)
      {
         // Next excludes max, and the division truncates toward zero, so 1..3 gives 1 or 2 evenly.
         // Bounds beyond about ±21 million overflow when scaled by 100.
         int precision = 100;
         max *= precision;
         min *= precision;
         int num = this.rand.Next(min, max);
         num /= precision;
         return num;
      }
   }
}
