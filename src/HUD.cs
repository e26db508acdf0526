/*
 * Holds the in-game overlay. The constructor creates the cargo, fuel, hull power and
 * drill-settings widgets. Each frame, Update places a screen-space marker that points toward a
 * fixed home point, refreshes cargo and fuel, and stores the depth in tiles. Draw then paints the
 * marker with its label and distance before each widget draws itself. Mouse and keyboard states
 * are kept between calls as the previous frame's values, and fuel and hull power are lowered only
 * through the two Drain methods.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Audio;

namespace Infinidrill
{
    public class HUD
    {
        private MouseState mouseStateCurrent;
        private MouseState mouseStatePrevious;

        private KeyboardState keyboardStateCurrent;
        private KeyboardState keyboardStatePrevious;
        /// <summary>
        /// Keys that were down at the end of the previous Update. It is null before the first call,
        /// which is why the release loop checks it before iterating.
        /// </summary>
        private Keys[] keysPressedPrevious;

        /// <summary>
        /// Maps the top-row digit keys D0 to D9 to their characters; numpad keys are not included.
        /// </summary>
        Dictionary<Keys, String> dictionary;

        Cargo cargo;
        public Dictionary<Keys, String> Dictionary
        {
            get { return dictionary; }     
            set { dictionary = value; }     
        }

        public Cargo Cargo
        {
            get { return cargo; }
            set { cargo = value; }
        }

        Fuel fuel;
        public Fuel Fuel
        {
            get { return fuel; }
            set { fuel = value; }
        }

        HullPower power;

        public HullPower Power
        {
            get { return power; }
            set { power = value; }
        }

        DrillSettingsButton drillSettingsButton;
        List<Lands> cargoItems;

        int depth;
        public List<Lands> CargoItems
        {
            get { return cargoItems; }
            set { cargoItems = value; }
        }

        /// <summary>
        /// World point the marker aims at: four and a half tiles right and seventeen and a half
        /// tiles up from the origin. It uses integer math, so the halvings truncate when LAND_SIZE
        /// is odd.
        /// </summary>
        private Vector2 home = new Vector2((int)Helper.LAND_SIZE * 9 / 2, -(int)Helper.LAND_SIZE * 18 + (int)Helper.LAND_SIZE / 2);

        SpritesheetManager ssm;
        GraphicsDevice gd;
        Vector2 beaconPosition;
        int distance;
        int cash = 0;
        public int Cash
        {
            get { return cash; }
            set { cash = value; }
        }
        public int Depth
        {
            get { return depth; }
            set { depth = value; }
        }
        public HUD(SpritesheetManager ssm, GraphicsDevice gd)
        {
            this.ssm = ssm;
            this.gd = gd;

            InitDictionary();

            cargoItems = new List<Lands>();
            cargo = new Cargo(ssm, gd);
            cargo.MaxCargo = 10;

            fuel = new Fuel(ssm);
            power = new HullPower(ssm);
            drillSettingsButton = new DrillSettingsButton(ssm);
        }

        public void AddCargoItem(SpritesheetManager ssm, Lands type)
        {
            cargo.AddCargoItem(ssm, type);
        }
      
        private void InitDictionary()
        {
            dictionary = new Dictionary<Keys, string>();
            dictionary.Add(Keys.D0, "0");
            dictionary.Add(Keys.D1, "1");
            dictionary.Add(Keys.D2, "2");
            dictionary.Add(Keys.D3, "3");
            dictionary.Add(Keys.D4, "4");
            dictionary.Add(Keys.D5, "5");
            dictionary.Add(Keys.D6, "6");
            dictionary.Add(Keys.D7, "7");
            dictionary.Add(Keys.D8, "8");
            dictionary.Add(Keys.D9, "9");
        }

        public void Update(GameTime gameTime, int depth, Vector2 pos, Camera2D camera)
        {
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Half the viewport minus 50, so a clamped marker stays at least 50 px inside every
            // edge.
            int halfScreenHeight = gd.Viewport.Height / 2 - 50;
            int halfScreenWidth = gd.Viewport.Width / 2 - 50;


            beaconPosition = home - pos;
            distance = (int)beaconPosition.Length();

            // Near home, meaning within four viewport widths (under 3200 px for an 800 px wide
            // viewport), the marker is parked at (-100000, -100000), far off screen, and Draw
            // still issues its calls there.
            if (distance < gd.Viewport.Width * 4)
            {
                beaconPosition = new Vector2(-100000, -100000);
            }
            else
            {
                // Normalize only runs when distance is at least four viewport widths, so it never
                // sees a zero vector for a non-empty viewport. For an 800x600 viewport with home
                // straight up, the result is (0,-1), scaled to (0,-400), clamped to (0,-250), then
                // shifted to (400,50).
                beaconPosition.Normalize();
                beaconPosition *= (gd.Viewport.Width / 2);

                // Each axis is clamped separately, which keeps the marker inside the inset box but
                // can bend its angle when it points toward a corner.
                if (beaconPosition.X > halfScreenWidth) beaconPosition.X = halfScreenWidth;
                if (beaconPosition.Y > halfScreenHeight) beaconPosition.Y = halfScreenHeight;
                if (beaconPosition.X < -halfScreenWidth) beaconPosition.X = -halfScreenWidth;
                if (beaconPosition.Y < -halfScreenHeight) beaconPosition.Y = -halfScreenHeight;

                // Shifts from centre-relative offsets to screen coordinates, including the
                // viewport's own origin.
                beaconPosition += new Vector2(gd.Viewport.X + (gd.Viewport.Width / 2),
                                              gd.Viewport.Y + (gd.Viewport.Height / 2));
            }


            mouseStateCurrent = Mouse.GetState();

            if (mouseStateCurrent.LeftButton == ButtonState.Pressed)
            {

            }
            else if (mouseStateCurrent.LeftButton == ButtonState.Released && mouseStatePrevious.LeftButton == ButtonState.Pressed)
            {

            }

            mouseStatePrevious = mouseStateCurrent;

            keyboardStateCurrent = Keyboard.GetState();


            if (keysPressedPrevious != null)
            {
                foreach (Keys k in keysPressedPrevious)
                {
                    if (dictionary.ContainsKey(k))
                    {
                        if (keyboardStateCurrent.IsKeyUp(k))
                        {

                        }
                    }
                }
            }

            // Snapshot for the next Update's release check; GetPressedKeys returns a new array
            // each call.
            keysPressedPrevious = keyboardStateCurrent.GetPressedKeys();
            keyboardStatePrevious = keyboardStateCurrent;

            cargo.Update(gameTime);
            fuel.Update();
            // The parameter shadows the field, hence the "this." prefix. Integer division
            // truncates the pixel depth toward zero into whole tiles.
            this.depth = depth / (int)Helper.LAND_SIZE;
        }

        public void DrainPower(float amount)
        {
            // The float is truncated before subtracting, so any drain below 1.0, such as 0.9,
            // removes nothing.
            power.PowerLevel -= (int)amount;
        }

        public void DrainFuel(int amount)
        {
            fuel.FuelLevel -= amount;
        }

        public void Draw(SpriteBatch spriteBatch, SpriteFont font, GraphicsDevice gd, Camera2D camera)
        {
            // draw beacon thats pointed at home / surface
            spriteBatch.Begin();
            // Convert.ToString on Misc.Blank yields the enum name, so the sprite is looked up by
            // that name and drawn as a 10x10 yellow square.
            spriteBatch.Draw(ssm.GetSpriteSheet(), new Rectangle((int)beaconPosition.X, (int)beaconPosition.Y, 10, 10), ssm.GetRectangle(Convert.ToString(Misc.Blank)), Color.Yellow);
            spriteBatch.DrawString(font, "Home", new Vector2((int)beaconPosition.X-14, (int)beaconPosition.Y+10), Color.Yellow, 0, Vector2.Zero, 0.8f, SpriteEffects.None, 0);
            // Integer division by 100 turns the pixel distance into the shown figure, e.g. 3250
            // becomes "32 ft".
            spriteBatch.DrawString(font, (distance / 100 ).ToString() + " ft", new Vector2((int)beaconPosition.X - 14, (int)beaconPosition.Y + 25), Color.Yellow, 0, Vector2.Zero, 0.8f, SpriteEffects.None, 0);
            // Ended here because each widget below calls Begin itself, and SpriteBatch throws if
            // Begin is called again before End.
            spriteBatch.End();

            // Each of these begins its own batch: the Hull, Fuel and Cargo bars down the top left,
            // and the Upgrade button top right, just above the frame rate line.
            power.Draw(spriteBatch, font);
            fuel.Draw(spriteBatch, font);
            cargo.Draw(spriteBatch, font);
            drillSettingsButton.Draw(spriteBatch, font, gd);
        }
    }
}
