using System.Collections.Generic;

using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.Core.Input;
// There's namespace collision with PSM input and this one, this is easier to deal with if it was in a different namespace entirely, but used here for abstraction.
using Psm = Sce.PlayStation.Core.Input;

namespace aldeTor.Input {
	public class InputSystem {
		//These are to keep track of previously seen input, so we can generate an input event and update our hardware input record.
		private		Psm.GamePadData							PrevGamePadData;

		public 		HardwareInputRecord						hw_input;
		public		InputMapper								input_mapper;
		public		GameInputRecord							game_input;
		public		InputCounters							counters;

		public InputSystem() {
			this.input_mapper	= new InputMapper();

			// Map primary device mapper, quit only
			this.hw_input	= new HardwareInputRecord();

			// Setup a gameinput with primary device mapper and no force
			this.game_input	= new GameInputRecord();

			// Map primary gameinput input to hw input
			this.counters	= new InputCounters();

			// This is a bit of an exception, since the quit is the only device that matters directly to the input system, it doesn't need any combination of devices, nor bias to the primary device, etc.  I'm
			// Hard core mapping it so we can get quickly to it and use it without any extra layer of indirection for handling logic about combining devices, etc.
			this.InputMapAdd(new InputMap(this.hw_input.quit, this.game_input.quit));
		}

		//This is for adding input into the game input record from other sources
		public uint InputMapAdd(InputMap mapping) {
			 return this.input_mapper.Add(mapping);
		}
		
		public void InputMapRemove(uint id) {
			this.input_mapper.Remove(id);
		}

		/// <summary>
		/// Device clears must come before the poll, or this frame's presses would be erased; player
		/// resets must come before mapping, or mapped input would be wiped.
		/// </summary>
		public void Loop(uint time_delta) {
			this.counters.loops++;	// Do you own loop count here, Psm updates on the loops where events have been polled

			//The order is important here:
			// (0) advance the hardware devices
			this.hw_input.Loop(time_delta);

			// (1) poll for new events and process ones that need immediate attention to hw_input
			this.hw_loop(time_delta);

			// (2) clear out old info from pplayer input
			this.game_input.Loop(time_delta);

			// Map hw and punt into player input
			this.input_mapper.Loop(time_delta);
		}

		// Tee Hee:  AldeTor Pun, was a sony library Pun origianlly
		public int Initialize() {
			// Initialize data structures (and allocate data structures on the heap) so we don't do it on every poll input pass.
			this.hw_initialize();

			return 0;
		}

		

		/// <summary>
		/// Left-stick Y, axis 1, uses a reversed output range so stick up gives the higher value.
		/// </summary>
		private void hw_initialize() {
			for (int i = 0; i < 4; i++) {
				for (int j = 0; j < 4; j++) {
					//Setup Defaults
					this.hw_input.joysticks[i].axis[j].SetDeadZone(0f);
					this.hw_input.joysticks[i].axis[j].SetInputRange(-1f, 0f, 1f);
					// -1,1 -> 0, 1 is correct and 0,1 -> 0,1 is correct, since the y is inverted in the psp, at least using the standard sce library getData, it gives us -y to 
					// +y but since 1 is 'up' on the psp, we need it to actually give us 1 when it is positive Y, and -1 when it is negative Y.
					if (j == 1) {
						this.hw_input.joysticks[i].axis[j].SetOutputRange(1f, 0f);
					} else {
						this.hw_input.joysticks[i].axis[j].SetOutputRange(0f, 1f);
					}
				}
			}
		}
		
		// This is for updating the hardware button states
		private void ButtonUpdate(Psm.GamePadButtons prev_val, Psm.GamePadButtons new_val, Digital input) {
			
			// Inputs are single masked bits, so any change is an edge and nonzero means down.
			if (prev_val != new_val) {
				if (new_val != 0) {
					input.Press();
				} else {
					input.Release();
				}
			}
		}
		
		// Update the inputs of each device
		private void hw_loop(uint time_delta) {
			// Only pad 0 is polled; the other joysticks are never fed.
			Joystick		Psm1_Joystick			= this.hw_input.joysticks[0];	//This is the one to store off info for we used in polling.

			// Joystick
			Psm1_Joystick.Loop(time_delta);

			// Port 0 is read on every frame.
			Psm.GamePadData		Psm1_GamePadData	= Psm.GamePad.GetData(0);
			
			this.ButtonUpdate(this.PrevGamePadData.Buttons & Psm.GamePadButtons.Left,	Psm1_GamePadData.Buttons & Psm.GamePadButtons.Left,			Psm1_Joystick.dpad[2]);
			this.ButtonUpdate(this.PrevGamePadData.Buttons & Psm.GamePadButtons.Right,	Psm1_GamePadData.Buttons & Psm.GamePadButtons.Right,		Psm1_Joystick.dpad[3]);
			this.ButtonUpdate(this.PrevGamePadData.Buttons & Psm.GamePadButtons.Up,		Psm1_GamePadData.Buttons & Psm.GamePadButtons.Up,			Psm1_Joystick.dpad[0]);
			this.ButtonUpdate(this.PrevGamePadData.Buttons & Psm.GamePadButtons.Down,	Psm1_GamePadData.Buttons & Psm.GamePadButtons.Down,			Psm1_Joystick.dpad[1]);

			this.ButtonUpdate(this.PrevGamePadData.Buttons & Psm.GamePadButtons.Cross,		Psm1_GamePadData.Buttons & Psm.GamePadButtons.Cross,		Psm1_Joystick.buttons[0]);
			this.ButtonUpdate(this.PrevGamePadData.Buttons & Psm.GamePadButtons.Circle,		Psm1_GamePadData.Buttons & Psm.GamePadButtons.Circle,		Psm1_Joystick.buttons[1]);
			this.ButtonUpdate(this.PrevGamePadData.Buttons & Psm.GamePadButtons.Triangle,	Psm1_GamePadData.Buttons & Psm.GamePadButtons.Triangle,		Psm1_Joystick.buttons[2]);
			this.ButtonUpdate(this.PrevGamePadData.Buttons & Psm.GamePadButtons.Square,		Psm1_GamePadData.Buttons & Psm.GamePadButtons.Square,		Psm1_Joystick.buttons[3]);

			this.ButtonUpdate(this.PrevGamePadData.Buttons & Psm.GamePadButtons.L,			Psm1_GamePadData.Buttons & Psm.GamePadButtons.L,			Psm1_Joystick.buttons[4]);
			this.ButtonUpdate(this.PrevGamePadData.Buttons & Psm.GamePadButtons.R,			Psm1_GamePadData.Buttons & Psm.GamePadButtons.R,			Psm1_Joystick.buttons[5]);
			this.ButtonUpdate(this.PrevGamePadData.Buttons & Psm.GamePadButtons.Start,		Psm1_GamePadData.Buttons & Psm.GamePadButtons.Start,		Psm1_Joystick.buttons[6]);
			this.ButtonUpdate(this.PrevGamePadData.Buttons & Psm.GamePadButtons.Select,		Psm1_GamePadData.Buttons & Psm.GamePadButtons.Select,		Psm1_Joystick.buttons[7]);

			this.ButtonUpdate(this.PrevGamePadData.Buttons & Psm.GamePadButtons.Enter, 		Psm1_GamePadData.Buttons & Psm.GamePadButtons.Enter,		Psm1_Joystick.buttons[8]);

			// Joystick axes: left x, left y, right x, right y
			Psm1_Joystick.axis[0].Loop(Psm1_GamePadData.AnalogLeftX,		time_delta);
			Psm1_Joystick.axis[1].Loop(Psm1_GamePadData.AnalogLeftY,		time_delta);
			Psm1_Joystick.axis[2].Loop(Psm1_GamePadData.AnalogRightX, 		time_delta);
			Psm1_Joystick.axis[3].Loop(Psm1_GamePadData.AnalogRightY,		time_delta);

			//copy the previous data for processing input state next go around
			this.PrevGamePadData	= Psm1_GamePadData;
		}
	}
}
