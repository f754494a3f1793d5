/*
 * Defines the attack projectiles and effect sprites: a pumpkin bomb that explodes into a
 * fireblast, a spinning axe and boomerang, a shield that sits on the player, an ice blast, a
 * frozen monster that breaks into corpses, a homing magic ball, a spiralling magic blast and a
 * short-lived dust puff. Each class runs through its Loop, which first calls the base update and
 * then animates by choosing sprite cells and flips from total_time and direction. Impacts go
 * through the MakeHit*Actor overrides on the base projectile. Several of these create new actors
 * or lights and keep only the light's id in light_id, so the light is looked up again each frame.
 * Objects tied to a player store player_id and rebuild their position from that player on every
 * update.
 */
using System;

using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;

using aldeTor.Helpers;
using aldeTor.Assets;
using aldeTor.Mathematics;
using aldeTor.Scenes;
using aldeTor.GameObjects;
using GamePlay;

namespace aldeTor.GameObjects {
    /// <summary>
    /// Bomb projectile that turns any hit into a tile-centred explosion and a fireblast actor.
    /// </summary>
    public class PumpkinBombObject : ProjectileObject {
        /// <summary>
        /// Chooses the explosion sound and the fireblast generation, and is copied onto the
        /// fireblast.
        /// </summary>
        public bool player_spawned = false;

        public PumpkinBombObject() : base() {
        }

        /// <summary>
        /// Creates the bomb's light as a kid of the "dungeon" scene object, at the bomb's current
        /// position, with a warm tint (red 1.2, green 0.85, blue 0.40) and a 16-unit falloff. If
        /// the dungeon or the new kid is missing, it returns with no light. The force flag is not
        /// read here.
        /// </summary>
        public override void AddLight(bool force) {
            PumpkinBombLightObject light = null;

            SceneObject dungeon = null;
            Engine.objects.FindKid<SceneObject>("dungeon", ref dungeon, 0);
            if (dungeon == null) {
                return;
            }

            dungeon.CreateKid<PumpkinBombLightObject>(ref light, 0);
            if (light == null) {
                return;
            }

            // Links the light back to this sprite by id. The bomb keeps only light_id, so later
            // code has to look the light up again.
            light.game_sprite_id = this.id;
            light.position.x = this.mat.x;
            light.position.y = this.mat.y;
            light.position.z = this.mat.z;
            light.static_position = true;
            light.attach_to_game_sprite = this.attach_light;
            // String.Copy gives the light its own string instance with the same clock text.
            light.clock = String.Copy(this.clock);
            light.shadcast = false;
            light.diffuse.color.r = 1.2f;
            light.diffuse.color.g = 0.85f;
            light.diffuse.color.b = 0.40f;
            light.falloff_radius = 16.0f;
            light.falloff_exp = 0.85f;
            this.light_id = light.id;
        }

        /// <summary>
        /// Plays the impact effect at pos and spawns a fireblast centred on the map tile that holds
        /// the bomb's centre. When hit_player is true, the fireblast grows back the way the bomb
        /// came, its collision box is turned off, and the player gets a verboten position just
        /// behind them. It ends by playing the explosion sound for a player bomb or an enemy bomb.
        /// </summary>
        public void FireFireblast(Vec3 pos, bool hit_player) {

            int mx,my;
            // mx and my are the tile indices of the bomb's centre. A tile centre is (index + 0.5)
            // times the sprite size: tile 4 with 16-wide sprites gives x = 72.
            map.GetMapCoords(this.center, out mx, out my);

            // A null pos means the caller has no contact point. The tile centre at height 35 is
            // used instead, written into the shared test vector.
            if (pos == null) {
                test.x = (mx + 0.5f) * this.map.spritesheet_asset.sprite_width;
                test.y = (my + 0.5f) * this.map.spritesheet_asset.sprite_height;
                test.z = 35.0f;
                pos = test;
            }

            // Calls the base version directly because this class overrides MakeHitWallActor to
            // route back into FireFireblast, so a plain call would recurse without end.
            base.MakeHitWallActor(pos);

            float target_x = (mx + 0.5f) * this.spritesheet_asset.sprite_width;
            float target_y = (my + 0.5f) * this.spritesheet_asset.sprite_height;

            FireblastObject fb = null;
            // The fireblast shares this bomb's clock. If it is not created, the method returns
            // before the sound plays.
            FireblastObject.MakeNewFireBlast(out fb, this.clock, target_x, target_y, 50.0f, true);
            if (fb == null) {
                return;
            }

            // Dir_Count is not one of the four travel directions, so the fireblast gets no travel
            // direction of its own.
            fb.dir = MoveDir.Dir_Count;
            if(hit_player) {

                // Forces growth opposite to the bomb's direction: a bomb flying Left grows its
                // fire Right, back toward where it came from. Any other dir leaves force_grow_dir
                // as it was.
                switch (this.dir){
                    case MoveDir.Left:
                        fb.force_grow_dir = MoveDir.Right;
                        break;
                    case MoveDir.Right:
                        fb.force_grow_dir = MoveDir.Left;
                        break;
                    case MoveDir.Down:
                        fb.force_grow_dir = MoveDir.Up;
                        break;
                    case MoveDir.Up:
                        fb.force_grow_dir = MoveDir.Down;
                        break;
                }
            }
            fb.lifetime = 300;
            fb.growth_rate = 50;
            // Player bombs get generation 2 and all others 100. The value and player_spawned are
            // passed on unchanged, so the fireblast code decides what they mean.
            if (this.player_spawned) {
                fb.generation = 2;
            }
            else fb.generation = 100;
            fb.player_spawned = this.player_spawned;

            if (hit_player) {
                // Looks up the fireblast's first collision box and turns it off if one exists, so
                // the blast from a player hit does not collide through that box.
                fb.FindKid<CollisionBoxObject>(0, ref fb.colbox);
                if (fb.colbox != null) {
                    fb.colbox.active = false;
                }
                
                PlayerObject player = null;
                // Requires a scene actor named "player"; its centre is read directly.
                Scene.FindSceneActor<PlayerObject>("player", ref player);
                this.test.Set( player.center );

                // The stored position is the player's centre moved 1 unit back toward where the
                // bomb came from, for horizontal travel only. For example, a bomb moving Left with
                // the player at x 100 gives 101.
                if (this.dir == MoveDir.Left) {
                    this.test.x += 1.0f;
                }
                if (this.dir == MoveDir.Right) {
                    this.test.x -= 1.0f;
                }

                player.SetVerbotenPos(this.test, 500);
            }

            // Both branches use the same sound id and the sfx volume from the save data; only the
            // clip name differs.
            if (this.player_spawned) {
                Engine.sound.SoundPlay(1000000000 + 71644672, "ppbomb_explode", 0, Game.save_data.sfx_volume, 0.0f, false);
            }
            else Engine.sound.SoundPlay(1000000000 + 71644672, "pbomb_explode", 0, Game.save_data.sfx_volume, 0.0f, false);
        }

        /// <summary>
        /// Plays the same impact effect and sound as FireFireblast but spawns no fireblast and does
        /// not touch the player. The tile-centre fallback is computed only when pos is null.
        /// </summary>
        public void MakeExplosion(Vec3 pos, bool hit_player) {
            if (pos == null) {
                int mx,my;
                map.GetMapCoords(this.center, out mx, out my);
                test.x = (mx + 0.5f) * this.map.spritesheet_asset.sprite_width;
                test.y = (my + 0.5f) * this.map.spritesheet_asset.sprite_height;
                test.z = 35.0f;
                pos = test;
            }

            base.MakeHitWallActor(pos);

            if (this.player_spawned) {
                Engine.sound.SoundPlay(1000000000 + 71644672, "ppbomb_explode", 0, Game.save_data.sfx_volume, 0.0f, false);
            }
            else Engine.sound.SoundPlay(1000000000 + 71644672, "pbomb_explode", 0, Game.save_data.sfx_volume, 0.0f, false);
        }


        /// <summary>
        /// Every hit kind ends in FireFireblast. Wall and monster hits skip the player handling; a
        /// player hit includes it.
        /// </summary>
        public override void MakeHitWallActor(Vec3 pos) {
            this.FireFireblast(pos, false);
        }

        public override void MakeHitPlayerActor(Vec3 pos) {
            this.FireFireblast(pos, true);
        }

        /// <summary>
        /// A monster hit is handled exactly like a wall hit.
        /// </summary>
        public override void MakeHitMonsterActor(Vec3 pos) {
            MakeHitWallActor(pos);
        }

        public override void Loop(uint time_delta) {
            base.Loop(time_delta);
        }
    }

    /// <summary>
    /// Thrown axe that flies through monsters and appears to spin by cycling two sprite cells with
    /// flips.
    /// </summary>
    public class ThrowingAxeObject : ProjectileObject {

        public ThrowingAxeObject() : base() {
            this.pass_through_monsters = true;
        }

        /// <summary>
        /// mod splits each 300-unit cycle of total_time into four 75-unit frames. For example,
        /// total_time 160 gives 160 % 300 = 160, and 160 / 75 = 2, the third frame. Each direction
        /// uses the same two cells in its own flip order. A dir outside the four leaves the image
        /// unchanged.
        /// </summary>
        public void Animate() {
            int mod = (int)(this.total_time % 300) / 75;
            switch (this.dir) {
                case MoveDir.Left:
                    switch (mod) {
                        case 0:
                            this.image.Set(13, 5, false, false);
                            break;
                        case 1:
                            this.image.Set(14, 5, true, true);
                            break;
                        case 2:
                            this.image.Set(13, 5, true, true);
                            break;
                        case 3:
                            this.image.Set(14, 5, false, false);
                            break;
                    }
                    break;
                case MoveDir.Up:
                    switch (mod) {
                        case 0:
                            this.image.Set(14, 5, false, false);
                            break;
                        case 1:
                            this.image.Set(13, 5, false, false);
                            break;
                        case 2:
                            this.image.Set(14, 5, true, true);
                            break;
                        case 3:
                            this.image.Set(13, 5, true, true);
                            break;
                    }
                    break;
                case MoveDir.Right:
                    switch (mod) {
                        case 0:
                            this.image.Set(13, 5, true, false);
                            break;
                        case 1:
                            this.image.Set(14, 5, false, true);
                            break;
                        case 2:
                            this.image.Set(13, 5, false, true);
                            break;
                        case 3:
                            this.image.Set(14, 5, true, false);
                            break;
                    }
                    break;
                case MoveDir.Down:
                    switch (mod) {
                        case 0:
                            this.image.Set(14, 5, false, true);
                            break;
                        case 1:
                            this.image.Set(13, 5, false, true);
                            break;
                        case 2:
                            this.image.Set(14, 5, true, false);
                            break;
                        case 3:
                            this.image.Set(13, 5, true, false);
                            break;
                    }
                    break;
            }

        }

        /// <summary>
        /// Animate runs after the base update, so the frame matches this update's total_time.
        /// </summary>
        public override void Loop(uint time_delta) {
            base.Loop(time_delta);
            Animate();
        }
    }

    /// <summary>
    /// Boomerang projectile whose spin uses the axe's four-frame, 75-unit cycle with different
    /// cells.
    /// </summary>
    public class BoomerangObject : ProjectileObject {

        public BoomerangObject() : base() {
            // bounce_count 1 is a setting read by the base projectile; the bouncing itself happens
            // there.
            this.bounce_count = 1;
        }

        /// <summary>
        /// Uses the same frame timing and flip order as ThrowingAxeObject.Animate; only the cells
        /// differ.
        /// </summary>
        public void Animate() {
            int mod = (int)(this.total_time % 300) / 75;
            switch (this.dir) {
                case MoveDir.Left:
                    switch (mod) {
                        case 0:
                            this.image.Set(15, 13, false, false);
                            break;
                        case 1:
                            this.image.Set(15, 14, true, true);
                            break;
                        case 2:
                            this.image.Set(15, 13, true, true);
                            break;
                        case 3:
                            this.image.Set(15, 14, false, false);
                            break;
                    }
                    break;
                case MoveDir.Up:
                    switch (mod) {
                        case 0:
                            this.image.Set(15, 14, false, false);
                            break;
                        case 1:
                            this.image.Set(15, 13, false, false);
                            break;
                        case 2:
                            this.image.Set(15, 14, true, true);
                            break;
                        case 3:
                            this.image.Set(15, 13, true, true);
                            break;
                    }
                    break;
                case MoveDir.Right:
                    switch (mod) {
                        case 0:
                            this.image.Set(15, 13, true, false);
                            break;
                        case 1:
                            this.image.Set(15, 14, false, true);
                            break;
                        case 2:
                            this.image.Set(15, 13, false, true);
                            break;
                        case 3:
                            this.image.Set(15, 14, true, false);
                            break;
                    }
                    break;
                case MoveDir.Down:
                    switch (mod) {
                        case 0:
                            this.image.Set(15, 14, false, true);
                            break;
                        case 1:
                            this.image.Set(15, 13, false, true);
                            break;
                        case 2:
                            this.image.Set(15, 14, true, false);
                            break;
                        case 3:
                            this.image.Set(15, 13, true, false);
                            break;
                    }
                    break;
            }

        }

        public override void Loop(uint time_delta) {
            base.Loop(time_delta);
            Animate();
        }
    }

    /// <summary>
    /// Shield that sits on its player at height 80, wobbles around that point, carries its own
    /// point light, and hides while player record 0 is teleporting.
    /// </summary>
    public class MagicSheildObject : ProjectileObject {
        public uint player_id;
        public int anim_offset;
        public float angle;
        public float angle_speed;
        public float radius;

        /// <summary>
        /// Kills the shield's light when the shield is disposed, so the light does not outlive it.
        /// A missing light is ignored.
        /// </summary>
        public override void Dispose() {
            base.Dispose();
            PointLightObject light = null;
            GameObject.FindObject<PointLightObject>(this.light_id, ref light);
            if (light == null) {
                return;
            }
            light.Kill();
        }

        /// <summary>
        /// light_id 0 means there is no light yet, which makes the first Loop create one.
        /// </summary>
        public MagicSheildObject() : base() {
            this.light_id = 0;
            this.player_id = 0;
            this.placed = true;
        }

        /// <summary>
        /// Four 75-unit phases, shifted by anim_offset, each pick a cell and nudge the position 3
        /// units left, up, right or down. Loop has just copied the player's x and y, so the nudge
        /// is relative to the player. The light is then moved onto the shield.
        /// </summary>
        public void Animate() {
            float off = 3.0f;
            int mod = (int)((this.total_time + this.anim_offset) % 300) / 75;
            PointLightObject light;
       
            switch (mod) {
                case 0:
                    this.image.Set(8, 2, false, false);
                    this.mat.x -= off;
                    break;
                case 1:
                    this.image.Set(9, 2, false, false);
                    this.mat.y += off;
                    break;
                case 2:
                    this.image.Set(8, 2, true, true);
                    this.mat.x += off;
                    break;
                case 3:
                    this.image.Set(9, 2, true, true);
                    this.mat.y -= off;
                    break;
            }

            light = null;
            GameObject.FindObject<PointLightObject>(this.light_id, ref light);
            if (light == null) {
                return;
            }

            light.position.Set( this.mat );

            // Teleport state comes from player record 0. While it is set, the shield is hidden,
            // its collision box is inactive and its light is off.
            PlayerRecord player = Game.GetPlayerRecord(0);
            this.hide = player.teleporting;
            if (this.colbox != null) {
                this.colbox.active = !player.teleporting; 
            }
            light.off = player.teleporting;
        }

        /// <summary>
        /// Spawns the "magicsheild_light" scene actor and keeps only its id. If that fails,
        /// light_id stays 0 and the next Loop tries again.
        /// </summary>
        public void CreateLight() {
            GameObject light;

            Scene.CreateSceneActor("magicsheild_light", out light);
            if (light == null) {
                return;
            }

            this.light_id = light.id;
        }

        /// <summary>
        /// The order matters. The position is copied from the player first, Animate then offsets it
        /// and moves the light, and only then are the object matrix and collision rect rebuilt, so
        /// drawing and collision use this update's position. If the player is not found, the copy
        /// is skipped.
        /// </summary>
        public override void Loop(uint time_delta) {
            base.Loop(time_delta);

            if (this.light_id == 0) {
                this.CreateLight();
            }

            PlayerObject player = null;
            GameObject.FindObject<PlayerObject>(this.player_id, ref player);
            if (player != null) {
                this.mat.x = player.mat.x;
                this.mat.y = player.mat.y;
                this.mat.z = 80;
            }

            this.Animate();
            this.UpdateObjMatrix();
            if (this.colbox != null) {
                this.colbox.UpdateRect();
            }
        }
    }

    /// <summary>
    /// Ice projectile whose look changes over its life: two start-up stages, then a loop that flips
    /// the sprite every 150 units.
    /// </summary>
    public class IceBlastObject : ProjectileObject {

        /// <summary>
        /// Stages depend on total_time: under 125, under 250, then the looping stage. In the loop,
        /// mod is 0 for the first 150 units of each 300-unit cycle and 1 for the rest. For example,
        /// total_time 400 gives 100 / 150 = 0, which selects the flipped image. Left and Right
        /// share cells and differ only in flip_x. Up and Down share cells and differ only in
        /// flip_y.
        /// </summary>
        public void Animate() {
            int mod = (int)(this.total_time % 300) / 150;
            switch (this.dir) {
                case MoveDir.Left:
                    if (this.total_time < 125) {
                        this.image.row = 15;
                        this.image.colomn = 10;
                        this.image.flip_x = false;
                        this.image.flip_y = false;
                    } else if (this.total_time < 250) {
                        this.image.row = 15;
                        this.image.colomn = 10;
                        this.image.flip_x = false;
                        this.image.flip_y = false;
                    } else {
                        this.image.row = 14;
                        this.image.colomn = 10;
                        this.image.flip_x = false;
                        if (mod > 0) {
                            this.image.flip_y = false;
                        } else {
                            this.image.flip_y = true;
                        }
                    }
                    break;
                case MoveDir.Right:
                    if (this.total_time < 125) {
                        this.image.row = 15;
                        this.image.colomn = 10;
                        this.image.flip_x = true;
                        this.image.flip_y = false;
                    } else if (this.total_time < 250) {
                        this.image.row = 15;
                        this.image.colomn = 10;
                        this.image.flip_x = true;
                        this.image.flip_y = false;
                    } else {
                        this.image.row = 14;
                        this.image.colomn = 10;
                        this.image.flip_x = true;
                        if (mod > 0) {
                            this.image.flip_y = false;
                        } else {
                            this.image.flip_y = true;
                        }
                    }
                    break;
                case MoveDir.Up:
                    if (this.total_time < 125) {
                        this.image.row = 14;
                        this.image.colomn = 11;
                        this.image.flip_x = false;
                        this.image.flip_y = true;
                    } else if (this.total_time < 250) {
                        this.image.row = 13;
                        this.image.colomn = 11;
                        this.image.flip_x = false;
                        this.image.flip_y = true;
                    } else {
                        this.image.row = 13;
                        this.image.colomn = 10;
                        if (mod > 0) {
                            this.image.flip_x = false;
                        } else {
                            this.image.flip_x = true;
                        }
                        this.image.flip_y = true;
                    }
                    break;
                case MoveDir.Down:
                    if (this.total_time < 125) {
                        this.image.row = 14;
                        this.image.colomn = 11;
                        this.image.flip_x = false;
                        this.image.flip_y = false;
                    } else if (this.total_time < 250) {
                        this.image.row = 13;
                        this.image.colomn = 11;
                        this.image.flip_x = false;
                        this.image.flip_y = false;
                    } else {
                        this.image.row = 13;
                        this.image.colomn = 10;
                        if (mod > 0) {
                            this.image.flip_x = false;
                        } else {
                            this.image.flip_x = true;
                        }
                        this.image.flip_y = false;
                    }
                    break;
            }
        }

        public override void Loop(uint time_delta) {
            base.Loop(time_delta);
            Animate();
        }
    }

    /// <summary>
    /// Frozen monster that breaks into the dead monster's body and a generic corpse when it hits
    /// something.
    /// </summary>
    public class FrozenMonsterObject : ProjectileObject {
        /// <summary>
        /// dead_monster_name is both the scene actor name used for a quest corpse and the name
        /// passed for kill quest points. dead_monster_image is the picture copied onto the first
        /// corpse.
        /// </summary>
        public string dead_monster_name;
        public SpriteImage dead_monster_image;

        public FrozenMonsterObject() : base() {
            this.dead_monster_image = new SpriteImage();
        }

        /// <summary>
        /// Spawns two actors at pos, or at the centre of the current tile when pos is null. The
        /// first takes dead_monster_image at z -29 and is passed to Game.DoMonsterKillQuestPoints.
        /// The second is a "monster_corpse" with a fixed cell at z -28. These z values always
        /// replace the z from pos.
        /// </summary>
        public override void MakeHitWallActor(Vec3 pos) {

            bool is_quest_monster_corpse = false;

            // The first actor is a collectable hide only when the mode is AdventureMix, the first
            // subquest is CollectMonsterHides, and its target equals this monster's name.
            // Otherwise both actors are plain corpses.
            PlayerRecord player = Game.GetPlayerRecord(0);
            if (player.play_mode == PlayMode.AdventureMix &&
                player.quest.subquests[0].type == QuestType.CollectMonsterHides &&
                player.quest.subquests[0].target.Equals( this.dead_monster_name)) {
                is_quest_monster_corpse = true;
            }

            for (int i = 0; i < 2; i++) {

                GameObject sprite = null;
                SpriteObject sprite_object = null;

                if (i == 0 && is_quest_monster_corpse == true) {
                    Scene.CreateSceneActor(this.dead_monster_name, out sprite);
                } else {
                    Scene.CreateSceneActor("monster_corpse", out sprite);
                }

                if (sprite != null) {
                    sprite_object = sprite as SpriteObject;

                    if (pos != null) {
                        sprite_object.mat.x = pos.x;
                        sprite_object.mat.y = pos.y;
                        sprite_object.mat.z = pos.z;
                    }
                    else {
                        int mx,my;
                        map.GetMapCoords(this.center, out mx, out my);
                        sprite_object.mat.x = (mx + 0.5f) * this.map.spritesheet_asset.sprite_width;
                        sprite_object.mat.y = (my + 0.5f) * this.map.spritesheet_asset.sprite_height;
                        sprite_object.mat.z = -28.0f;
                    }

                    if (i == 0) {
                        sprite_object.image.Set( this.dead_monster_image );
                        sprite_object.mat.z = -29.0f;
                        if (is_quest_monster_corpse) {
                            // The named actor is treated as a WandererObject. It is marked placed
                            // and dead, its first collision box moves to the "hide" group, and
                            // dead_z records its resting height.
                            WandererObject wanderer = sprite_object as WandererObject;
                            wanderer.placed = true;
                            wanderer.is_dead = true;
                            wanderer.FindKid<CollisionBoxObject>(0, ref wanderer.colbox);
                            if (wanderer.colbox != null) {
                                wanderer.colbox.collision_group = "hide";
                            }
                            wanderer.dead_z = sprite_object.mat.z;
                        }

                    }
                    else {
                        sprite_object.image.Set(9, 8, false, false);
                        sprite_object.mat.z = -28.0f;
                    }

                    sprite_object.UpdateObjMatrix();

                    if (i == 0) {
                        Game.DoMonsterKillQuestPoints(this.dead_monster_name, sprite_object.center);
                    }
                }
            }

            // For a quest hide, the base wall effect is skipped and only hit_wall_sound plays, if
            // one is set.
            if (!is_quest_monster_corpse) { 
                base.MakeHitWallActor(pos);
            }
            else {
                if (this.hit_wall_sound != null) {
                    Engine.sound.SoundPlay(1, this.hit_wall_sound, 0, Game.save_data.sfx_volume, 0.0f, false);
                }
            }
        }

        public override void Loop(uint time_delta) {
            base.Loop(time_delta);
        }
    }

    /// <summary>
    /// Homing projectile that turns toward the nearest living monster on each update and picks one
    /// of several direction sprites.
    /// </summary>
    public class MagicBallObject : ProjectileObject {
        /// <summary>
        /// tgt_pos and tgt_dir are reused buffers. FindNearestEnemy writes into them, then Loop
        /// overwrites tgt_dir with the stepped heading. face_dir sets the first heading, and
        /// prev_angle carries the heading in radians between updates.
        /// </summary>
        public Vec3 tgt_pos;
        public Vec3 tgt_dir;
        public MoveDir face_dir;
        public float prev_angle;
        /// <summary>
        /// Radians per time unit, recomputed on the first update.
        /// </summary>
        private float turn_speed = 0.015f;

        public MagicBallObject() : base() {

            this.dir = MoveDir.Dir_Count;
            this.tgt_pos = new Vec3();
            this.tgt_dir = new Vec3();
        }

        /// <summary>
        /// Scans the kids of the "dungeon" scene object for monsters that are not dead and keeps
        /// the one with the smallest squared distance in the x-y plane. Outputs default to zero
        /// distance, zero angle and a +x heading. It returns false when there is no dungeon or no
        /// living monster.
        /// </summary>
        public bool FindNearestEnemy(Vec3 in_pos, Vec3 out_pos, Vec3 out_dir, out float dist, out float angle) {

            SceneObject overworld = null;
            dist = 0.0f;
            angle = 0.0f;
            out_pos.Set(0.0f);
            out_dir.Set(1.0f, 0.0f, 0.0f);

            Engine.objects.FindKid<SceneObject>("dungeon", ref overworld, 0);
            if (overworld == null) {
                return false;
            }

            MonsterObject nearest = null;
            MonsterObject kid = null;

            int i = 0;
            float d2 = float.MaxValue;
            while (overworld.FindKid<MonsterObject>(i, ref kid)) {
                ++i;
                if (kid.is_dead == true) {
                    continue;
                }

                this.test.Set(this.center);
                this.test.SubFrom(kid.center);

                // Height is ignored, and comparing squared distances avoids a square root for each
                // monster.
                float b = test.x * test.x + test.y * test.y;
                if (b < d2) {
                    d2 = b;
                    nearest = kid;
                }

            }

            if (nearest == null) {
                return false;
            }
            
            dist = (float)Math.Sqrt(d2);
            // A zero distance is raised to 0.1 so the divisions below never divide by zero.
            if(dist <= 0.0f) {
                dist = 0.1f;
            }

            out_pos.Set(nearest.center);
            out_dir.Set(nearest.center);
            out_dir.SubFrom(this.center);
            out_dir.z = 0.0f;
            out_dir.x /= dist;
            out_dir.y /= dist;
            // Turns the unit heading into an angle from 0 to 2pi: acos gives 0 to pi, and a
            // negative y mirrors it. For a target straight below, acos(0) = 1.57, and y < 0 makes
            // it 6.28 - 1.57 = 4.71.
            angle = (float)Math.Acos(out_dir.x);
            if (out_dir.y < 0) {
                angle = 6.28f - angle;
            }

            return true;
        }

        /// <summary>
        /// On the update where updates is 1, the heading starts from face_dir. turn_speed is then
        /// set so that turning to the first target angle takes 250 time units. Each update steps
        /// the heading toward the target using a step of turn_speed * time_delta, moves speed *
        /// time_delta along it, rebuilds the matrix and collision rect, and picks a sprite.
        /// </summary>
        public override void Loop (uint time_delta) {
  	        base.Loop(time_delta);

            float turn_speed_secs = 250.0f;
            float angle;
            float dist;
            float delta_angle;
            float speed = this.speed;

            if (this.updates == 1) {
                switch (this.face_dir) {
                    case MoveDir.Left:
                        this.prev_angle = MathHelpers.PI;
                        break;
                    case MoveDir.Right:
                        this.prev_angle = 0.0f;
                        break;
                    case MoveDir.Up:
                        this.prev_angle = MathHelpers.PI * 0.5f;
                        break;
                    case MoveDir.Down:
                        this.prev_angle = MathHelpers.PI * 1.5f;
                        break;
                }
            }

            // With no target, the current heading is kept and the ball flies straight.
            if(FindNearestEnemy(this.center, this.tgt_pos, this.tgt_dir, out dist, out angle ) == false) {
                angle = prev_angle;
            }

            if (this.updates == 1) {
                this.turn_speed = MathHelpers.GetAngleDist(this.prev_angle, angle) / turn_speed_secs;
            }
            
            float ts = this.turn_speed * (float)time_delta;
            
            angle = MathHelpers.StepTowardAngle(prev_angle, angle, ts);
            prev_angle = angle;

            tgt_dir.x = (float)Math.Cos(angle);
            tgt_dir.y = (float)Math.Sin(angle);

            float f = (float)time_delta * speed;
            this.mat.x += (tgt_dir.x * f);
            this.mat.y += (tgt_dir.y * f);

            this.UpdateObjMatrix();
            if (this.colbox != null) {
                this.colbox.UpdateRect();
            }

            // Recomputes the angle from tgt_dir so it lies from 0 to 2pi for the sector tests
            // below.
            angle = (float)Math.Acos(tgt_dir.x);
            if (tgt_dir.y < 0) {
                angle = 2 * MathHelpers.PI - angle;
            }

            // fa is pi/16, and the tests split the circle into narrow sectors around each axis
            // with diagonal cells between them. For example, a heading of pi/2 = 8fa falls between
            // 7fa and 9fa and uses the vertical cell. mod switches every 100 units of total_time
            // and flips the axis cells to animate them.
            float fa = MathHelpers.PI * 0.5f / 8.0f;
            bool mod = false;
            if (this.total_time % 200 / 100 > 0) {
                mod = true;
            }
            if (angle < fa || angle > 2 * MathHelpers.PI - fa) {
                this.image.Set(15, 8, true, mod);
            }
            else if (angle < fa * 7) {
                this.image.Set(9, 9, true, false);
            }
            else if (angle < fa * 9) {
                this.image.Set(15, 9, mod, false);
            }
            else if (angle < fa * 15) {
                this.image.Set(9, 9, false, false);
            }
            else if (angle < fa * 17) {
                this.image.Set(15, 8, false, mod);
            }
            else if (angle < fa * 23) {
                this.image.Set(9, 9, false, true);
            }
            else if (angle < fa * 25) {
                this.image.Set(15, 9, mod, true);
            }
            else {
                this.image.Set(9, 9, true, true);
            }
        }
    }

    /// <summary>
    /// Bolt that spirals out from its player in three timed phases, changing its image and light as
    /// it goes, and kills itself when the phases end.
    /// </summary>
    public class MagicBlastObject : ProjectileObject {
        public uint player_id;
        /// <summary>
        /// angle_start is the orbit angle at the start. radius_start, radius_pause and radius_stop
        /// are the radii at spawn, during the pause phase and at the end of the spiral.
        /// </summary>
        public float angle_start;
        public float angle_speed;
        public int radius_time;
        public float radius_start;
        public float radius_stop;

        private int anim_offset;
        private int phase_1_len;
        private int phase_2_len;
        private int phase_3_len;
        private float radius_pause;

        private float angle_offset;

        public MagicBlastObject() : base() {
            this.player_id = 0;
            this.angle_speed = 0.0075f;
            this.angle_start = 0.0f;
            this.radius_start = 0.0f;
            this.radius_stop = 200.0f;
            this.radius_time = 5000;
            // attach_light and light_actor are settings for the base projectile's light; Animate
            // finds that light through light_id.
            this.attach_light = true;
            this.light_actor = "magicblast_light";

            this.anim_offset = (int)this.id % 8 * 15;
            this.phase_1_len = 250;
            this.phase_2_len = 1000;
            this.phase_3_len = 1000;
            this.radius_pause = 16.0f;
        }

        /// <summary>
        /// image_blend from 0 to 1 picks one of three cells: below 0.5 gives 13, from 0.5 gives 14,
        /// and exactly 1 gives 15. The light intensity is baked after it is set, and the falloff
        /// radius follows light_radius. The angle argument is not read.
        /// </summary>
        public void Animate(float angle, float image_blend, float light_blend, float light_radius) {
            int which = (int)(image_blend * 2.0f);
            image.Set(13 + which, 12, false, false);

            PointLightObject light = null;
            GameObject.FindObject<PointLightObject>(this.light_id, ref light);
            if (light == null) {
                return;
            }

            light.diffuse.intensity = light_blend;
            light.diffuse.bake();
           
            light.falloff_radius = light_radius;
        }

        /// <summary>
        /// Phase 1 (250 units) grows the radius from radius_start to radius_pause without spinning
        /// while the light brightens. Phase 2 (1000) holds the radius, ramps the spin to 0.020
        /// radians per unit and blends the image toward full. Phase 3 (1000) spins at 0.020 while
        /// the radius grows toward radius_stop, the light fades along f squared, and the image
        /// blends back in the second half. After 2250 units the blast is killed.
        /// </summary>
        public override void Loop(uint time_delta) {
            base.Loop(time_delta);

            PlayerObject player = null;
            GameObject.FindObject<PlayerObject>(this.player_id, ref player);

            float secs = (float)time_delta;
            float radius;
            float img_blend = 0.0f;
            float light_blend = 1.0f;
            float light_radius = 24.0f;

            if (this.total_time < this.phase_1_len) {
                float f = (float)this.total_time / this.phase_1_len;
                radius = MathHelpers.LinearInterp(this.radius_start, this.radius_pause, f);
                this.angle_speed = MathHelpers.LinearInterp(0.0f, 0.0f, f);
                light_blend = MathHelpers.LinearInterp(0.25f, 0.75f, f);
                light_radius = MathHelpers.LinearInterp(8, 20, f);
                img_blend = 0.0f;
            } else if (this.total_time < this.phase_1_len + this.phase_2_len) {
                float f = (float)(this.total_time - this.phase_1_len);
                f /= this.phase_2_len;
                radius = this.radius_pause;
                this.angle_speed = MathHelpers.LinearInterp(0.0f, 0.020f, f);
                light_blend = MathHelpers.LinearInterp(0.75f, 1.25f, f);
                light_radius = MathHelpers.LinearInterp(20.0f, 28.0f, f);
                img_blend = f;
            } else if (this.total_time < this.phase_1_len + this.phase_2_len + this.phase_3_len) {
                float f = (float)(this.total_time - this.phase_1_len - this.phase_2_len);
                f /= this.phase_3_len;
                radius = MathHelpers.LinearInterp(this.radius_pause, this.radius_stop, f);
                this.angle_speed = 0.020f;
                light_blend = MathHelpers.LinearInterp(4.0f, 0.05f, f*f);
                light_radius = MathHelpers.LinearInterp(56.0f, 4.0f, f);
                img_blend = 1.0f;
                if (f > 0.5f) {
                    img_blend = (f - 0.5f) / 0.5f;
                    img_blend = 1.0f - img_blend;
                }
            } else {
                this.Kill();
                return;
            }

            // angle_offset adds up the spin over time, so a change in angle_speed between phases
            // bends the path instead of making it jump.
            this.angle_offset += secs * this.angle_speed;

            float angle = this.angle_start + this.angle_offset;
            // Subtracts 2pi until the angle is at most 2pi. For example, 7.0 becomes about 0.717.
            for (; angle > 2 * MathHelpers.PI; angle -= 2 * MathHelpers.PI) { }

            // The position is a polar point around the player's x and y. Without a player, the
            // blast orbits the origin and keeps its old z.
            this.mat.x = radius * (float)Math.Cos(angle);
            this.mat.y = radius * (float)Math.Sin(angle);
            if (player != null) {
                this.mat.x += player.mat.x;
                this.mat.y += player.mat.y;
                this.mat.z = 80.0f;
            }

            this.Animate(angle, img_blend, light_blend, light_radius);
            
            // Also ends the blast once the radius reaches radius_stop, before the matrix is
            // rebuilt.
            if (radius >= this.radius_stop) {
                this.Kill();
                return;
            }
            this.UpdateObjMatrix();
            if (this.colbox != null) {
                this.colbox.UpdateRect();
            }
        }
    }

    /// <summary>
    /// Small puff that drifts in one direction for three animation frames and then removes itself.
    /// </summary>
    public class DustPoofObject : SpriteObject {
        public MoveDir dir;
        public float speed;

        public DustPoofObject() : base() {
            // flip_x is picked at random for each puff to vary its look.
            this.image.flip_x = Engine.random.CoinFlip();
        }

        public override void Loop(uint time_delta) {
            base.Loop(time_delta);
            
            // Each frame lasts 128 units, so columns 13, 14 and 15 of row 2 show for 384 units in
            // total. Frame 3 kills the puff before it is drawn.
            uint frame = this.total_time / 128;
            if (frame >= 3) {
                this.Kill();
                return;
            }
            
            this.image.row = 2;
            this.image.colomn = (int)(13 + frame);

            // Speed is in units per time unit. Up raises y and Down lowers it, matching
            // MagicBallObject, where up is the angle pi/2. A dir outside the four leaves the puff
            // in place.
            float speed = this.speed * (float)time_delta;
            switch (this.dir) {
                case MoveDir.Left:
                    this.mat.x -= speed;
                    break;
                case MoveDir.Right:
                    this.mat.x += speed;
                    break;
                case MoveDir.Up:
                    this.mat.y += speed;
                    break;
                case MoveDir.Down:
                    this.mat.y -= speed;
                    break;
            }

            this.UpdateObjMatrix();
        }
    }
}
