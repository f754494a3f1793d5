/*
 * Handles collectible power-up pickups and the on-screen power-up indicator. A PowerUpObject with
 * no type picks one at random on its first update and shows the matching sheet cell. In MaximaMash
 * levels with power-up switching, it re-rolls its type through RotatePowerup every one to five
 * thousand time units. It removes itself if its type is None. The static helpers map a type to a
 * sprite row and column or to a one-character icon string, and UiPowerUpObject mirrors player 0's
 * current power-up, hiding itself when there is none.
 */
using System;
using aldeTor;
using aldeTor.Scenes;
using aldeTor.Mathematics;
using GamePlay;

namespace aldeTor.GameObjects
{
public class PowerUpObject : GameSpriteObject
{
	/// <summary>
	/// Countdown until the next type switch; starting at 0, the first switch happens on the first
	/// frame it counts.
	/// </summary>
	public int next_switch;
	public PowerUpType type;

	/// <summary>
	/// Cache of the enum values and their count, filled on first use and read only by
	/// RotatePowerup.
	/// </summary>
	public static PowerUpType[] types;
	public static int type_count;

	public PowerUpObject()
	{
		type = PowerUpType.None;
	}

	public override void Loop(uint time_delta)
	{

		if (updates == 0)
		{
			if (type == PowerUpType.None)
			{
				PowerUpType[] values = (PowerUpType[])Enum.GetValues(typeof(PowerUpType));
				// The lower bound of 1 keeps array index 0 of the enum values out of the draw.
				int index = Engine.random.RandSmall(1, values.GetLength(0));
				type = values[index];
			}

			SetPowerUpImage(this, type);
		}

		// Base Loop runs after the first-frame setup, so the type and image are already set when
		// it runs.
		base.Loop(time_delta);

		//switch to a new type
		PlayerRecord player = Game.GetPlayerRecord(0);
		if (player.play_mode == PlayMode.MaximaMash)
		{
			if (player.mmash_lvl_info.powerup_switching == true)
			{
				next_switch -= (int) time_delta;
				if (next_switch <= 0)
				{
					next_switch = Engine.random.RandSmall(1000, 5000);

					//rotate up or down the list
					type = RotatePowerup(type);

					SetPowerUpImage(this, type);
				}
			}
		}

		if (type == PowerUpType.None)
		{
			base.Kill();
		}
	}

	public static PowerUpType RotatePowerup(PowerUpType current_type)
	{
		if (PowerUpObject.types == null)
		{
			PowerUpObject.types = (PowerUpType[])Enum.GetValues(typeof(PowerUpType));
			PowerUpObject.type_count = PowerUpObject.types.GetLength(0);	
		}

		PowerUpType type;

		// Treats the enum's integer value as its array position. For a value of 1 or more,
		// stepping down by 1, adding a random offset, wrapping by count-1 and stepping up by 1
		// keeps the result in indices 1 to count-1. Example: count 17, value 5, offset 14 gives 4
		// + 14 = 18, 18 % 16 = 2, then +1 = 3.
		int type_index = (int) current_type;
		type_index--;
		type_index += Engine.random.RandSmall(0, PowerUpObject.type_count-1);
		type_index = type_index % (PowerUpObject.type_count-1);
		type_index++;

		type = PowerUpObject.types[type_index];

		return (type);
	}

	public static string GetIconString(PowerUpType type)
	{
		string icon_string;

		// Each listed type maps to one character; any other type, None included, yields a space.
		switch (type)
		{
			case PowerUpType.Sheild:
				icon_string = "u";
				break;	
			case PowerUpType.Knife:
				icon_string = "v";
			break;
			case PowerUpType.Torch:
				icon_string = "w";
			break;
			case PowerUpType.Fireball:
				icon_string = "x";
			break;
			case PowerUpType.Lightning:
				icon_string = "y";
			break;
			case PowerUpType.Teleport:
				icon_string = "z";
			break;
			case PowerUpType.Pbomb:
				icon_string = "j";
			break;
			case PowerUpType.Axe:
				icon_string = "t";
			break;
			case PowerUpType.SuperLight:
				icon_string = "i";
			break;
			case PowerUpType.MagicSheild:
				icon_string = "g";
			break;
			case PowerUpType.MagicBlast:
				icon_string = "#";
			break;
			case PowerUpType.MagicBall:
				icon_string = "+";
			break;	
			case PowerUpType.IceBlast:
				icon_string = "&";
			break;
			case PowerUpType.EspSpell:
				icon_string = "<";
			break;
			case PowerUpType.FreezeTimeSpell:
				icon_string = ">";
			break;
			case PowerUpType.Armour:
				icon_string = "`";
			break;
			default:
				icon_string = " ";
			break;
		}

		return(icon_string);
	}

	public static void SetPowerUpImage(SpriteObject sprite, PowerUpType powerup_type)
	{
		// Only the listed types set a row and column; others, such as None, leave the image as it
		// was.
		switch (powerup_type)
		{
			case PowerUpType.Knife:
				sprite.image.row = 2;
				sprite.image.colomn = 3;
			break;

			case PowerUpType.Sheild:
				sprite.image.row = 2;
				sprite.image.colomn = 1;
			break;

			case PowerUpType.Torch:
				sprite.image.row = 2;
				sprite.image.colomn = 7;
			break;

			case PowerUpType.Fireball:
				sprite.image.row = 2;
				sprite.image.colomn = 0;
			break;

			case PowerUpType.Lightning:
				sprite.image.row = 3;
				sprite.image.colomn = 3;
			break;

			case PowerUpType.Teleport:
				sprite.image.row = 5;
				sprite.image.colomn = 4;
			break;
	
			case PowerUpType.Pbomb:
				sprite.image.row = 5;
				sprite.image.colomn = 8;
			break;

			case PowerUpType.Axe:
				sprite.image.row = 5;
				sprite.image.colomn = 13;
			break;

			case PowerUpType.SuperLight:
				sprite.image.row = 4;
				sprite.image.colomn = 6;
			break;

			case PowerUpType.MagicSheild:
				sprite.image.row = 2;
				sprite.image.colomn = 10;
			break;

			case PowerUpType.MagicBlast:
				sprite.image.row = 5;
				sprite.image.colomn = 5;
			break;

			case PowerUpType.IceBlast:
				sprite.image.row = 9;
				sprite.image.colomn = 8;
			break;

			case PowerUpType.MagicBall:
				sprite.image.row = 6;
				sprite.image.colomn = 5;
			break;	

			case PowerUpType.EspSpell:
				sprite.image.row = 13;
				sprite.image.colomn = 15;
			break;

			case PowerUpType.FreezeTimeSpell:
				sprite.image.row = 14;
				sprite.image.colomn = 15;
			break;

			case PowerUpType.Armour:
				sprite.image.row = 15;
				sprite.image.colomn = 15;
			break;
		}
	}
}//./PowerUpObject


public class UiPowerUpObject : SpriteObject
{
	public UiPowerUpObject()
	{
	}

	public override void Loop(uint time_delta)
	{
		PlayerRecord player = Game.GetPlayerRecord(0);

		base.Loop(time_delta);

		// Called every frame even for None, which leaves the image unchanged and only hides the
		// sprite.
		PowerUpObject.SetPowerUpImage(this, player.current_powerup);

		if (player.current_powerup == PowerUpType.None)
		{
			hide = true;
		}
		else
		{
			hide = false;
		}
	}
}

}
