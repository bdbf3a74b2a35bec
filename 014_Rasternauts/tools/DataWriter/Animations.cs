using System.Collections.Generic;
using System.IO;
using Calranix.LanviVio;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DataWriter
{
    /// <summary>
    /// The 14 animation files, saved with AnimTexture.Save. Sprites and sequence ids are the ones
    /// the characters look up (RoseBiped/RosePlayer/RoseScientist, RoseVectornaut, RoseVectorBoss,
    /// RoseTank, RoseStandardTurret, RoseBossEye). Frame rectangles are in texture pixels; the sheet
    /// sizes they assume are listed in SheetSizes (each fits in 256x256).
    /// </summary>
    internal static class Animations
    {
        internal static readonly string[] SheetSizes =
        {
            "Characters/Rasternauts/{Rose,Joe,Clyde,Erica,Frank,Arnor,Miko,Scientist}: 128x48",
            "Characters/Vectors/Vectornaut: 144x168",
            "Characters/Vectors/Vector Boss: 192x144",
            "Characters/Vectors/Small RoboTank: 64x52, RoboTank: 64x116, Tank: 240x200, Big Tank: 234x142, Tank Platform: 92x52",
            "Characters/Vectors/Turret and Fireball Turret: 72x84",
            "Characters/Vectors/Boss Eye: 252x168",
        };

        // How a key's two orientation sectors (0 facing right, 1 facing left) are drawn.
        private enum Facing { Turn, Right, Left }

        private class Builder
        {
            internal readonly AnimTexture Anim = new AnimTexture(null);

            internal int Frame(int x, int y, int w, int h, float handleX, float handleY, params float[] altHandles)
            {
                AnimTextureFrame frame = new AnimTextureFrame(x, y, w, h);
                frame.Handle = new Vector2(handleX, handleY);
                for (int i = 0; i + 1 < altHandles.Length; i += 2)
                    frame.AddAltHandle(new Vector2(altHandles[i], altHandles[i + 1]));
                Anim.AddFrame(frame);
                return Anim.FrameCount - 1;
            }

            internal AnimTextureSprite Sprite(int defaultFrame, int anchorSprite = -1, int anchorAltHandle = 0, float x = 0, float y = 0)
            {
                AnimTextureSprite sprite = new AnimTextureSprite();
                sprite.DefaultFrame = defaultFrame;
                sprite.AnchorSprite = anchorSprite;
                sprite.AnchorAltHandle = anchorAltHandle;
                sprite.Position = new Vector2(x, y);
                Anim.AddSprite(sprite);
                return sprite;
            }

            /// <summary>
            /// One key per frame, each shown for time ms, with two orientation sectors.
            /// </summary>
            internal static void Sequence(AnimTextureSprite sprite, int id, Facing facing, AnimationProgress finish, int time, params int[] frames)
            {
                AnimationSequence sequence = new AnimationSequence(id, finish);
                foreach (int f in frames)
                {
                    AnimationFrame key = new AnimationFrame(time);
                    key.AddDisplayFrame(new AnimationDisplayFrame(f, facing == Facing.Left ? SpriteEffects.FlipHorizontally : SpriteEffects.None));
                    key.AddDisplayFrame(new AnimationDisplayFrame(f, facing == Facing.Right ? SpriteEffects.None : SpriteEffects.FlipHorizontally));
                    sequence.Frames.Add(key);
                }
                sprite.AddAnimation(sequence);
            }

            internal static void Hold(AnimTextureSprite sprite, int id, int frame, Facing facing = Facing.Turn)
            {
                Sequence(sprite, id, facing, AnimationProgress.Loop, 1000, frame);
            }
        }

        internal static void WriteAll(string folder)
        {
            Directory.CreateDirectory(folder);
            foreach (string name in new[] { "Rose", "base gun", "Erica", "arnor", "miko" })
                Biped(false).Save(Path.Combine(folder, name + ".anim"));
            Biped(true).Save(Path.Combine(folder, "scientist.anim"));
            Vectornaut().Save(Path.Combine(folder, "vectornaut.anim"));
            VectorBoss().Save(Path.Combine(folder, "vector boss.anim"));
            Tank(64, 36, 48, 8, 8).Save(Path.Combine(folder, "small robot.anim"));
            Tank(64, 100, 48, 8, 8).Save(Path.Combine(folder, "robot.anim"));
            Tank(240, 160, 160, 16, 24).Save(Path.Combine(folder, "tank.anim"));
            Tank(234, 114, 60, 12, 16).Save(Path.Combine(folder, "bigtank.anim"));
            Tank(92, 36, 48, 8, 8).Save(Path.Combine(folder, "tank platform.anim"));
            Turret().Save(Path.Combine(folder, "turret.anim"));
            BossEye().Save(Path.Combine(folder, "boss eye.anim"));
        }

        /// <summary>
        /// Player and scientist sheets, drawn at scale 3: sprites 0 legs, 1 head, 2 torso, 3 mouth,
        /// 4 bubble (five sprites, so players use 8-way aiming and no gun arm). The torso sits on the
        /// legs' alt handle 0 (hip), the head on the torso's alt handle 0 (neck), the mouth on the
        /// head's alt handle 0. Torso alt handle 1 is the muzzle the weapon fires from.
        /// </summary>
        private static AnimTexture Biped(bool scientist)
        {
            Builder b = new Builder();
            int legs = b.Frame(0, 0, 16, 8, 8, 8, 8, 0);
            int crouch = b.Frame(0, 8, 16, 4, 8, 4, 8, 0);
            int head = b.Frame(16, 0, 16, 8, 8, 8, 11, 6);
            int rest = b.Frame(32, 0, 16, 8, 8, 8, 8, 0, 14, 5);
            int right = b.Frame(48, 0, 16, 8, 8, 8, 8, 0, 16, 3);
            int upRight = b.Frame(64, 0, 16, 8, 8, 8, 8, 0, 15, 0);
            int up = b.Frame(80, 0, 16, 8, 8, 8, 8, 0, 10, -2);
            int downRight = b.Frame(96, 0, 16, 8, 8, 8, 8, 0, 15, 7);
            int down = b.Frame(112, 0, 16, 8, 8, 8, 8, 0, 10, 9);
            int closed = b.Frame(16, 8, 4, 1, 2, 0);
            int open = b.Frame(20, 8, 4, 2, 2, 0);
            int bubble = b.Frame(0, 16, 32, 32, 16, 28);

            AnimTextureSprite legsSprite = b.Sprite(legs);
            AnimTextureSprite headSprite = b.Sprite(head, 2, 0);
            AnimTextureSprite torsoSprite = b.Sprite(rest, 0, 0);
            AnimTextureSprite mouthSprite = b.Sprite(closed, 1, 0);
            b.Sprite(bubble);

            // Legs: RoseLand.AnimType 1 Stand .. 14 Turn.
            for (int id = 1; id <= 14; id++)
                Builder.Hold(legsSprite, id, id == 2 ? crouch : legs);

            // Torso: leg id + 100 (no gun) or + 200 (gun); the scientist shifts these by 20, 40, 60.
            int[] offsets = scientist ? new[] { 0, 20, 40, 60 } : new[] { 0 };
            foreach (int offset in offsets)
                for (int id = 1; id <= 15; id++)
                {
                    Builder.Hold(torsoSprite, 100 + id + offset, rest);
                    Builder.Hold(torsoSprite, 200 + id + offset, rest);
                }
            // Aim 301-307, +10 firing, +20 climbing, then crouch aim/fire and melee.
            if (!scientist)
            {
                for (int block = 300; block <= 330; block += 10)
                {
                    Builder.Hold(torsoSprite, block + 1, right);
                    Builder.Hold(torsoSprite, block + 2, upRight);
                    Builder.Hold(torsoSprite, block + 3, up, Facing.Right);
                    Builder.Hold(torsoSprite, block + 4, up, Facing.Left);
                    Builder.Hold(torsoSprite, block + 5, downRight);
                    Builder.Hold(torsoSprite, block + 6, down, Facing.Right);
                    Builder.Hold(torsoSprite, block + 7, down, Facing.Left);
                }
                Builder.Hold(torsoSprite, 341, right);
                Builder.Hold(torsoSprite, 342, right);
                Builder.Hold(torsoSprite, 351, right);
            }

            // Head: 401-404, 411, 412; the scientist asks for 401 + subtype and 451 + subtype.
            List<int> headIds = new List<int> { 401, 402, 403, 404, 411, 412 };
            if (scientist)
            {
                headIds.Clear();
                for (int subType = 0; subType <= 42; subType++)
                {
                    headIds.Add(401 + subType);
                    headIds.Add(451 + subType);
                }
            }
            foreach (int id in headIds)
                Builder.Hold(headSprite, id, head);

            // Mouth: 501 Closed, 502 Open, 503 HalfOpen, 504 Talk, 505 ShortTalk.
            Builder.Hold(mouthSprite, 501, closed);
            Builder.Hold(mouthSprite, 502, open);
            Builder.Hold(mouthSprite, 503, open);
            Builder.Sequence(mouthSprite, 504, Facing.Turn, AnimationProgress.Loop, 120, open, closed);
            Builder.Sequence(mouthSprite, 505, Facing.Turn, AnimationProgress.Stop, 120, open, closed);
            return b.Anim;
        }

        /// <summary>
        /// Sprites 0 body, 1 eyes (on the body's alt handle 0), 2 bubble; drawn at scale 1 (1.5 for
        /// heavies) with the body handle at the centre, as the bounding box is.
        /// </summary>
        private static AnimTexture Vectornaut()
        {
            Builder b = new Builder();
            int body = b.Frame(0, 0, 48, 72, 24, 36, 30, 16);
            int attack = b.Frame(48, 0, 48, 72, 24, 36, 30, 16);
            int neutral = b.Frame(96, 0, 16, 6, 8, 3);
            int angry = b.Frame(96, 8, 16, 6, 8, 3);
            int afraid = b.Frame(96, 16, 16, 6, 8, 3);
            int bubble = b.Frame(0, 72, 96, 96, 48, 48);

            AnimTextureSprite bodySprite = b.Sprite(body);
            AnimTextureSprite eyesSprite = b.Sprite(neutral, 0, 0);
            b.Sprite(bubble);

            for (int id = 1; id <= 14; id++)
                Builder.Hold(bodySprite, id, body);
            for (int id = 101; id <= 104; id++)
                Builder.Hold(bodySprite, id, attack);
            Builder.Hold(eyesSprite, 201, neutral);
            Builder.Hold(eyesSprite, 202, angry);
            Builder.Hold(eyesSprite, 203, afraid);
            return b.Anim;
        }

        /// <summary>
        /// One sprite, drawn at scale 1.5, handle at the bottom centre.
        /// </summary>
        private static AnimTexture VectorBoss()
        {
            Builder b = new Builder();
            int body = b.Frame(0, 0, 96, 144, 48, 144);
            int attack = b.Frame(96, 0, 96, 144, 48, 144);
            AnimTextureSprite sprite = b.Sprite(body);
            for (int id = 1; id <= 14; id++)
                Builder.Hold(sprite, id, body);
            for (int id = 101; id <= 103; id++)
                Builder.Hold(sprite, id, attack);
            return b.Anim;
        }

        /// <summary>
        /// Sprites 0 body (handle at the bottom centre; the large tank's is a little smaller than its
        /// 300x200 px bounding box, to fit a 256 px sheet), 1 barrel (pivot at its left end, placed at
        /// the body's centre, pointing right), 2 treads. Tanks request no sequences.
        /// </summary>
        private static AnimTexture Tank(int w, int h, int barrelW, int barrelH, int treadsH)
        {
            Builder b = new Builder();
            int body = b.Frame(0, 0, w, h, w / 2, h);
            int barrel = b.Frame(0, h, barrelW, barrelH, 0, barrelH / 2);
            int treads = b.Frame(0, h + barrelH, w, treadsH, w / 2, treadsH);
            b.Sprite(body);
            b.Sprite(barrel, -1, 0, 0, -h / 2);
            b.Sprite(treads);
            return b.Anim;
        }

        /// <summary>
        /// Sprites 0 dome and 1 barrel (pivot at its left end, pointing right); no sequences.
        /// </summary>
        private static AnimTexture Turret()
        {
            Builder b = new Builder();
            int dome = b.Frame(0, 0, 72, 72, 36, 36);
            int barrel = b.Frame(0, 72, 48, 12, 0, 6);
            b.Sprite(dome);
            b.Sprite(barrel);
            return b.Anim;
        }

        /// <summary>
        /// One sprite: 1 Open, 2 Angry, 3 Bruised, 4 Blink, 5 Hurt, 6 BruiseBlink. The blinks run
        /// once (keys 1-5 closed, as RoseBossEye hides the eyeball for those) and stop.
        /// </summary>
        private static AnimTexture BossEye()
        {
            Builder b = new Builder();
            int open = b.Frame(0, 0, 84, 84, 42, 42);
            int angry = b.Frame(84, 0, 84, 84, 42, 42);
            int bruised = b.Frame(168, 0, 84, 84, 42, 42);
            int closed = b.Frame(0, 84, 84, 84, 42, 42);
            int hurt = b.Frame(84, 84, 84, 84, 42, 42);
            AnimTextureSprite sprite = b.Sprite(open);
            Builder.Hold(sprite, 1, open);
            Builder.Hold(sprite, 2, angry);
            Builder.Hold(sprite, 3, bruised);
            Builder.Sequence(sprite, 4, Facing.Turn, AnimationProgress.Stop, 40, open, closed, closed, closed, closed, closed, open);
            Builder.Hold(sprite, 5, hurt);
            Builder.Sequence(sprite, 6, Facing.Turn, AnimationProgress.Stop, 40, bruised, closed, closed, closed, closed, closed, bruised);
            return b.Anim;
        }
    }
}
