/*
 * The game's main class runs a state machine over GameState. Update and Draw each switch on the
 * current state and pass the frame to the matching menu or, during play, to the world generator,
 * the vehicle and the parallax backgrounds. Menus are built in LoadContent and report back through
 * events, and most handlers just set the state. Loading is spread over many frames: the block pool
 * fills a step at a time, a new game then generates files one per frame, and StartGame finally
 * builds the vehicle before play begins. Fixed time step and vsync are turned off when loading
 * starts and turned back on when play begins.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Infinidrill.Menu;

namespace Infinidrill
{
    public class InfinidrillGame : Game
    {
        #region Members
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        Camera2D camera;
        Generator generator;
        SpriteFont font;
        SpriteFont hudFont;
        /// <summary>
        /// Null until StartGame runs. The GamePlaying branch, the sell, upgrade and shop handlers,
        /// and the play-time Draw all dereference it, so they depend on loading having finished.
        /// </summary>
        Vehicle drill;
        Effect _effect;
        SpritesheetManager ssm;
        KeyboardState prevKBState;
        /// <summary>
        /// Options read from the loading menu when a new game starts and passed to the Generator;
        /// resuming passes null instead.
        /// </summary>
        string[] values;

        /// <summary>
        /// Selects which screen Update and Draw serve; the event handlers and the loading branches
        /// change screens by assigning it.
        /// </summary>
        GameState state;

        AudioEngine audioEngine;
        SoundBank soundBank;
        WaveBank waveBank;

        MenuLoading menuLoading;
        MenuMain menuMain;
        MenuOptions menuOptions;
        MenuSell menuSell;
        MenuBuy menuBuy;
        MenuUpgrade menuUpgrade;
        MenuDrillShop menuShop;

        /// <summary>
        /// Order matters: Draw treats indexes 0 to 2 as cloud layers tinted by CloudAlpha, and 3
        /// and 4 as star layers tinted by StarAlpha.
        /// </summary>
        List<Background> _backgrounds = new List<Background>();
        /// <summary>
        /// Last result of Generator.GenerateFile; the new-game loading phase keeps going until it
        /// becomes false.
        /// </summary>
        bool filesNotDone = true;
        /// <summary>
        /// Stays true until the block pool is filled and CalculateCurrent has run; while true, both
        /// loading states only fill the pool.
        /// </summary>
        bool firstLoad = true;

        /// <summary>
        /// Heights compared against the negated camera Y in Draw, so higher positions have more
        /// negative Y. Stars fade in above -60000, clouds fade in from 0, and clouds fade out above
        /// -15000.
        /// </summary>
        int StarHeight = 60000;
        int CloudHeight = 0;
        int CloudEndHeight = 15000;
        #endregion

        /// <summary>
        /// Null until LoadContent runs; the same batch is handed to the Generator.
        /// </summary>
        public SpriteBatch SpriteBatch
        {
            get { return spriteBatch; }
        }

        public Camera2D Camera
        {
            get { return camera; }
        }

        #region Constructor
        /// <summary>
        /// Sets an 800x600 back buffer and starts on the main menu.
        /// </summary>
        public InfinidrillGame()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
            IsMouseVisible = true;

            // set the width and height of the screen.
            graphics.PreferredBackBufferWidth = 800;
            graphics.PreferredBackBufferHeight = 600;

            // set the current state to the menu
            state = GameState.MenuMain;
        }
        #endregion

        protected override void Initialize()
        {
            // Added before base.Initialize, because the base call initializes the registered
            // components and then calls LoadContent.
            Components.Add(new FrameRateCounter(this));
            base.Initialize();
        }

        #region Content Load
        /// <summary>
        /// Order matters here: the spritesheet manager and sound bank must exist before the menus,
        /// since each menu constructor takes them.
        /// </summary>
        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);

            // create a new camera with a zoom factor set to 0.2 (default)
            camera = new Camera2D(GraphicsDevice.Viewport, 0.2f);

            // create a new spritesheet manager (loads all required textures)
            ssm = new SpritesheetManager(Content);

            // load all the audio files
            audioEngine = new AudioEngine("Content\\Audio\\Audio.xgs");
            // Both banks are tied to the audio engine created just above; soundBank goes to every
            // menu and later to the vehicle.
            waveBank = new WaveBank(audioEngine, "Content\\Audio\\Wave Bank.xwb");
            soundBank = new SoundBank(audioEngine, "Content\\Audio\\Sound Bank.xsb");
            
            // initialize the menus for the game
            menuOptions = new MenuOptions(ssm, soundBank);
            // Each menu reports back through its own events. The handlers below mostly just switch
            // the state.
            menuOptions.Back +=
                new MenuOptions.OptionHandler(menuOptions_Back);
            // Each menu loads the same title font; the ContentManager caches by asset name, so
            // repeated loads return the loaded asset.
            menuOptions.MenuTitle = Content.Load<SpriteFont>("Fonts/menuTitle");

            menuLoading = new MenuLoading(ssm, soundBank, GraphicsDevice);
            menuLoading.Ready +=
                new MenuLoading.GenerateHandler(menuNewGame_Ready);
            menuLoading.MenuTitle = Content.Load<SpriteFont>("Fonts/menuTitle");

            menuMain = new MenuMain(ssm, soundBank, GraphicsDevice);
            menuMain.NewGame +=
                new MenuMain.NewGameHandler(menuMain_NewGame);
            menuMain.ResumeGame +=
                new MenuMain.NewGameHandler(menuMain_ResumeGame);
            menuMain.Options +=
                new MenuMain.NewGameHandler(menuMain_Options);
            menuMain.Exit +=
                new MenuMain.NewGameHandler(menuMain_Exit);
            menuMain.MenuTitle = Content.Load<SpriteFont>("Fonts/menuTitle");

            menuSell = new MenuSell(ssm, soundBank, GraphicsDevice);
            menuSell.Back +=
                new MenuSell.SellHandler(menuSell_Back);
            menuSell.SellAll +=
                new MenuSell.SellHandler(menuSell_SellAll);
            menuSell.MenuTitle = Content.Load<SpriteFont>("Fonts/menuTitle");

            menuBuy = new MenuBuy(ssm, soundBank, GraphicsDevice);
            menuBuy.Back += new MenuBuy.BuyHandler(menuBuy_Back);
            menuBuy.MenuTitle = Content.Load<SpriteFont>("Fonts/menuTitle");

            menuUpgrade = new MenuUpgrade(ssm, soundBank, GraphicsDevice);
            menuUpgrade.Back += new MenuUpgrade.UpgradeHandler2(menuUpgrade_Back);
            menuUpgrade.BuyModule += new MenuUpgrade.UpgradeHandler(menuUpgrade_BuyModule);
            menuUpgrade.Upgrade += new MenuUpgrade.UpgradeHandler3(menuUpgrade_Upgrade);
            menuUpgrade.MenuTitle = Content.Load<SpriteFont>("Fonts/menuTitle");

            menuShop = new MenuDrillShop(ssm, soundBank, GraphicsDevice);
            menuShop.Back += new MenuDrillShop.ShopHandler(menuShop_Back);
            menuShop.BuyDrill += new MenuDrillShop.ShopHandler2(menuShop_BuyDrill);
            menuShop.MenuTitle = Content.Load<SpriteFont>("Fonts/menuTitle");

            // load the fonts that will be used to display text throughout the game
            font = Content.Load<SpriteFont>("Fonts/debug");
            // hudFont is used for the vehicle and its HUD; the debug font goes to the menus and
            // the generator.
            hudFont = Content.Load<SpriteFont>("Fonts/hud");

            // load the background textures
            Vector2 screenCenter = new Vector2(
                GraphicsDevice.Viewport.Width / 2,
                GraphicsDevice.Viewport.Height / 2);
            // The add order fixes each layer's index: three cloud layers first, then two star
            // layers.
            _backgrounds.Add(new Background(Content.Load<Texture2D>(
              "Textures/Stars/Clouds1"), screenCenter, 0.05f, 0.6f));
            _backgrounds.Add(new Background(Content.Load<Texture2D>(
              "Textures/Stars/Clouds2"), screenCenter, 0.03f, 0.8f));
            _backgrounds.Add(new Background(Content.Load<Texture2D>(
              "Textures/Stars/Clouds3"), screenCenter, 0.04f, 1.0f));
            _backgrounds.Add(new Background(Content.Load<Texture2D>(
              "Textures/Stars/StarsLarge"), screenCenter, 0.02f, 1.0f));
            _backgrounds.Add(new Background(Content.Load<Texture2D>(
              "Textures/Stars/StarsMedium"), screenCenter, 0.01f, 1.0f));

            // load the overlaying shader effect
            _effect = Content.Load<Effect>("Shaders/Starfield");
            // Set once here; only ScrollMatrix changes per layer in Draw.
            _effect.Parameters["ViewportSize"].SetValue(new Vector2(
              GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height));
        }
        #endregion

        #region Menu Stuff
        /// <summary>
        /// Raised by the loading menu; it jumps straight to play without the StartGame step done in
        /// Update.
        /// </summary>
        void menuNewGame_Ready()
        {
            state = GameState.GamePlaying; // go into the playing state
        }
        /// <summary>
        /// Hands the shop's chosen grid to the existing vehicle, so it needs a vehicle already
        /// built.
        /// </summary>
        void menuShop_BuyDrill(int[,] map)
        {
            drill.ChangeMap(map);
        }
        void menuShop_Back()
        {
            state = GameState.GamePlaying;
        }
        /// <summary>
        /// Applies the upgrade, then rebuilds the upgrade menu from the changed vehicle so the
        /// screen shows new values. The last argument is false here and true after buying a module.
        /// </summary>
        void menuUpgrade_Upgrade(Part part, bool engine)
        {
            //Upgrade the part
            drill.UpgradePart(part, engine);
            menuUpgrade.UpdateMenu(drill, GraphicsDevice,false);
            
        }
        void menuUpgrade_BuyModule(Part part, Parts type)
        {
            drill.AddModule(part,type);
            menuUpgrade.UpdateMenu(drill, GraphicsDevice,true);
            
        }
        void menuUpgrade_Back()
        {
            state = GameState.GamePlaying;
        }
        void menuBuy_Back()
        {
            state = GameState.GamePlaying;
        }
        /// <summary>
        /// Raised by the vehicle. The menu gets a snapshot of cargo and cash before the state
        /// switches, so it opens with current values.
        /// </summary>
        void drill_MenuSell()
        {
            //go into the sell state
            menuSell.UpdateCargo(drill.hud.Cargo, drill.hud.Cash);
            state = GameState.MenuSell;
        }
        /// <summary>
        /// Sums Value times Count over every cargo item, adds the total to cash, then empties the
        /// cargo. For example, items (10, 3) and (25, 2) add 30 + 50 = 80. An empty cargo adds 0.
        /// </summary>
        void menuSell_SellAll()
        {
            int total = 0;
            foreach(CargoItem item in drill.hud.Cargo.cargoItems) {
                total += item.Value * item.Count;
            }
            drill.hud.Cash += total;
            drill.hud.Cargo.cargoItems.Clear();
            menuSell.UpdateCargo(drill.hud.Cargo, drill.hud.Cash); //reset the menu
        }
        void menuSell_Back()
        {
            state = GameState.GamePlaying;
        }
        void menuNewGame_Back()
        {
            // go back to the main menu
            state = GameState.MenuMain;
        }
        /// <summary>
        /// Unlike a new game, no saved files are deleted and null is passed instead of menu values.
        /// Fixed step and vsync are turned off so loading steps run as often as possible. Update
        /// turns them back on once loading is done.
        /// </summary>
        void menuMain_ResumeGame()
        {
            state = GameState.LoadingResume; // go into the loading state
            generator = new Generator(ssm, Content, camera, GraphicsDevice, 
                this.SpriteBatch, null);
            
            this.IsFixedTimeStep = false;
            graphics.SynchronizeWithVerticalRetrace = false;
        }
        void menuOptions_Back()
        {
            state = GameState.MenuMain;
        }
        /// <summary>
        /// Chunks are saved only if a generator exists, meaning a game was loaded or started during
        /// this run.
        /// </summary>
        void menuMain_Exit() {

            if(generator != null)
                generator.SaveAllChunks();

            this.Exit();
        }
        void menuMain_Options()
        {
            state = GameState.MenuOptions;
        }
        /// <summary>
        /// Saved files are deleted before the generator is built, so the new world starts without
        /// earlier chunks.
        /// </summary>
        void menuMain_NewGame()
        {
            state = GameState.Loading; // go into the loading state

            values = menuLoading.GetValues();

            Generator.DeleteAllFiles();
            generator = new Generator(ssm, Content, camera, GraphicsDevice,
                this.SpriteBatch, values);
            
            // Dont wait for VSync
            this.IsFixedTimeStep = false;
            graphics.SynchronizeWithVerticalRetrace = false;
        }
        void menuNewGame_StartGame()
        {
            StartGame();
            generator.CreateBase(new Rectangle(
                0,
                -Helper.LAND_SIZE * 20,
                Helper.LAND_SIZE * 9,
                Helper.LAND_SIZE * 5));
            drill.Position = new Vector2(
                Helper.LAND_SIZE * 9 / 2,
                -Helper.LAND_SIZE * 18 + Helper.LAND_SIZE / 2);
            state = GameState.GamePlaying;
        }
        #endregion

        /// <summary>
        /// Builds the vehicle and hooks its sell event. It refreshes the generator around the
        /// camera so the land tree holds nearby blocks, lifts the vehicle out of any land, and then
        /// clears blocks around it. Both loading paths call this before entering play.
        /// </summary>
        void StartGame()
        {
            // create a new vehicle object
            drill = new Vehicle(GraphicsDevice, ssm, soundBank, Content);
            drill.MenuSell +=
                new Vehicle.VehicleHandler(drill_MenuSell);

            // refresh the generator around the camera
            generator.Refresh(camera.WorldSize);

            // move the drill up until it no longer collides with land
            List<Land> landBlocks = new List<Land>();
            // Each pass lifts the drill one LAND_SIZE for every collidable block it overlaps, so
            // two overlapping blocks lift it two sizes in one pass. The loop ends after a pass
            // that finds no collidable block, which requires drill.Rectangle to follow the changed
            // Position.
            bool loopFlag = false;
            while(!loopFlag) {
                loopFlag = true;
                landBlocks = generator.LandTree.GetObjects(drill.Rectangle);
                foreach(Land landBlock in landBlocks) {

                    Land curBlock = landBlock;
                    if(curBlock.Collidable) {
                        // Changing a member of Position in place compiles only because Position is
                        // a field, not a struct-typed property.
                        drill.Position.Y -= Helper.LAND_SIZE;
                        loopFlag = false;
                    }
                    
                }
            }

            drill.Velocity = Vector2.Zero;
            // The query box is 200 by 200 and centred on the rectangle's top-left corner, not on
            // its middle.
            landBlocks = generator.LandTree.GetObjects(new Rectangle(
                                drill.Rectangle.X - 100,
                                drill.Rectangle.Y - 100,
                                200, 200));
            foreach(Land landBlock in landBlocks) {
                Land curBlock = landBlock;
                // Removes each block found around the vehicle's starting spot.
                generator.DeleteBlock(curBlock.Chunk, curBlock, false,
                                    false);
            }
        }

        protected override void UnloadContent()
        {
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // While the window is inactive the state switch is skipped, but base.Update and the
            // keyboard snapshot below still run.
            if(this.IsActive) {
                // get total game elapsed time since last frame in seconds
                float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

                // XACT needs the engine updated each frame for cues to play and advance.
                audioEngine.Update();
            
                // always update the camera
                camera.Update(gameTime);

                switch(state) {
                    case GameState.MenuMain:
                        menuMain.Update(gameTime);
                        break;
                    case GameState.Loading:
                        menuLoading.Update(gameTime);
                        // Loading has two phases. The first fills the block pool a step per frame,
                        // adding 1 percent per step. The second generates one file per frame,
                        // adding 2 percent each.
                        if(firstLoad) {
                            // pool blocks in small groups (based on allotted size)
                            // this allows the program to get back to main thread
                            // and switch threads without the OS killing the program
                            if(generator.InitializeBlockPoolGradual()) {    
                                menuLoading.Percent += 1;
                            }
                            else {
                                // Runs once, on the frame the pool reports it is finished.
                                generator.CalculateCurrent(camera.WorldSize);
                                firstLoad = false;
                            }
                        }
                        else {
                            // True while more files remain, so each frame produces one file until
                            // it returns false.
                            filesNotDone = generator.GenerateFile();
                        
                            menuLoading.Percent += (2);
                            if(!filesNotDone)
                            {
                                //We are done
                                StartGame();
                                // The base spans 9 blocks wide and 5 high, starting 20 blocks
                                // above zero. The drill is then placed inside it, overriding where
                                // StartGame put it. With a LAND_SIZE of 32, the base covers x 0 to
                                // 288 and y -640 to -480, and the drill sits at (144, -560).
                                generator.CreateBase(new Rectangle(
                                    0,
                                    -Helper.LAND_SIZE * 20,
                                    Helper.LAND_SIZE * 9,
                                    Helper.LAND_SIZE * 5));
                                drill.Position = new Vector2(
                                    Helper.LAND_SIZE * 9 / 2,
                                    -Helper.LAND_SIZE * 18 + Helper.LAND_SIZE / 2);

                                // Restores the frame pacing turned off when loading began.
                                this.IsFixedTimeStep = true;
                                graphics.SynchronizeWithVerticalRetrace = true;
                                state = GameState.GamePlaying;
                            }
                        }

                        break;
                    case GameState.LoadingResume:
                        menuLoading.Update(gameTime);
                        // Resuming skips file generation: once the pool is filled, the bar jumps
                        // to 100. The next frame starts the game, with the drill left where
                        // StartGame placed it, since no base is created.
                        if(firstLoad) {
                            // pool blocks in small groups (based on allotted size)
                            // this allows the program to get back to main thread
                            // and switch threads without the OS killing the program
                            if(generator.InitializeBlockPoolGradual()) {
                                menuLoading.Percent += 1;
                            }
                            else {
                                generator.CalculateCurrent(camera.WorldSize);
                                firstLoad = false;
                                menuLoading.Percent = 100;
                            }
                        }
                        else {
                            //We are done
                            StartGame();

                            this.IsFixedTimeStep = true;
                            graphics.SynchronizeWithVerticalRetrace = true;
                            state = GameState.GamePlaying;
                        }

                        break;
                    case GameState.GamePlaying:

                        // The else-if chain lets only one panning key act per frame. When no key
                        // is held, as with P, the camera snaps back onto the drill.
                        if(Keyboard.GetState().IsKeyDown(Keys.I))
                            camera.Move(new Vector2(0, -50f));
                        else if(Keyboard.GetState().IsKeyDown(Keys.K))
                            camera.Move(new Vector2(0, 50f));
                        else if(Keyboard.GetState().IsKeyDown(Keys.J))
                            camera.Move(new Vector2(-50f, 0));
                        else if(Keyboard.GetState().IsKeyDown(Keys.L))
                            camera.Move(new Vector2(50f, 0));
                        else if(Keyboard.GetState().IsKeyDown(Keys.P))
                            camera.Pos = drill.Position;
                        else camera.Pos = drill.Position; // follow drill by default

                        //Zoom
                        if(Keyboard.GetState().IsKeyDown(Keys.Z))
                            camera.Zoom += 0.01f;
                        else if(Keyboard.GetState().IsKeyDown(Keys.X))
                            camera.Zoom -= 0.01f;

                        // Each key refreshes its menu with current data before switching. The rest
                        // of this branch still runs for the frame in which the state changes.
                        if(Keyboard.GetState().IsKeyDown(Keys.F1)) {
                            menuSell.UpdateCargo(drill.hud.Cargo, drill.hud.Cash);
                            state = GameState.MenuSell;
                        }
                        else if(Keyboard.GetState().IsKeyDown(Keys.F2)) {
                            menuBuy.UpdateMenu(drill.hud.Cash);
                            state = GameState.MenuBuy;
                        }
                        else if(Keyboard.GetState().IsKeyDown(Keys.F3)) {
                            menuUpgrade.UpdateMenu(drill,GraphicsDevice, true);
                            state = GameState.MenuUpgrade;
                        }
                        else if(Keyboard.GetState().IsKeyDown(Keys.F4)) {
                            menuShop.UpdateMenu(drill, GraphicsDevice, true);
                            state = GameState.MenuDrillShop;
                        }
                        // Checked every frame, so holding F5 saves again on each frame it stays
                        // down.
                        if(Keyboard.GetState().IsKeyDown(Keys.F5)) {
                            // Save the game
                            generator.SaveAllChunks();
                        }

                        // update the generator, and the vehicle
                        generator.Refresh(camera.WorldSize);
                        generator.Update(gameTime);
                        generator.SimulateAllWater();
                        drill.Update(gameTime, generator, camera);

                        // Each layer gets the drill and camera each frame for its scrolling.
                        foreach(Background b in _backgrounds)
                            b.Update(drill, camera);

                        break;
                    case GameState.MenuOptions:
                        menuOptions.Update(gameTime);
                        break;
                    case GameState.MenuSell:
                        menuSell.Update(gameTime);
                        break;
                    case GameState.MenuBuy:
                        menuBuy.Update(gameTime);
                        break;
                    case GameState.MenuUpgrade:
                        menuUpgrade.Update(gameTime);
                        break;
                    case GameState.MenuDrillShop:
                        menuShop.Update(gameTime);
                        break;

                }
            }

            base.Update(gameTime);
            prevKBState = Keyboard.GetState();
        }

        protected override void Draw(GameTime gameTime)
        {
            // Menus draw on black; play clears again below with a height-based sky color.
            GraphicsDevice.Clear(new Color(0, 0, 0));

            // transformation matrix for camera
            Matrix m = camera.GetTransformation();

            switch(state) {
                case GameState.MenuMain:
                    menuMain.Draw(spriteBatch, font, GraphicsDevice);
                    break;
                case GameState.Loading:
                    menuLoading.Draw(spriteBatch, font, GraphicsDevice);
                    break;
                case GameState.LoadingResume:
                    menuLoading.Draw(spriteBatch, font, GraphicsDevice);
                    break;
                case GameState.GamePlaying:
                    // declare background colors
                    int R = 69;
                    int G = 138;
                    int B = 205;

                    int CloudAlpha = 0;
                    int StarAlpha = 0;

                    // adjust background colors depending on height
                    R -= (int)Math.Abs(camera.Pos.Y / 300.0f);
                    G -= (int)Math.Abs(camera.Pos.Y / 300.0f);
                    B -= (int)Math.Abs(camera.Pos.Y / 300.0f);

                    // ensure background colors don't go negative
                    if(R < 0) R = 0;
                    if(G < 0) G = 0;
                    if(B < 0) B = 0;

                    // Three height bands. Above -60000, StarAlpha is the distance past -60000
                    // divided by 50, so -65000 gives 100. Between -60000 and -15000, StarAlpha
                    // always ends at 0, and CloudAlpha is 255 minus the distance past -15000 over
                    // 50, so -20000 gives 155. Between 0 and -15000, CloudAlpha is the height over
                    // 50, so -5000 gives 100. At Y 0 or below, both stay 0.
                    if(camera.Pos.Y < -StarHeight) {
                        StarAlpha += (int)Math.Abs((camera.Pos.Y + StarHeight) / 50.0f);
                    }
                    else if(camera.Pos.Y < -CloudEndHeight) {
                        StarAlpha -= (int)Math.Abs((camera.Pos.Y + StarHeight) / 50.0f);
                        if(StarAlpha < 0)
                            StarAlpha = 0;
                        CloudAlpha = 255;
                        CloudAlpha -= (int)Math.Abs((camera.Pos.Y + CloudEndHeight) / 50.0f);
                        if(CloudAlpha < 0)
                            CloudAlpha = 0;
                    }
                    else if(camera.Pos.Y < -CloudHeight) {
                        CloudAlpha += (int)Math.Abs((camera.Pos.Y + CloudHeight) / 50.0f);
                        if(CloudAlpha > 255)
                            CloudAlpha = 255;
                    }



                    // ensure star alpha doesn't go over 255
                    if(StarAlpha > 255)
                        StarAlpha = 255;
                    // clear the screen to the new background color
                    GraphicsDevice.Clear(new Color(R, G, B));

                    // draw all the backgrounds
                    for(int i = 0; i < _backgrounds.Count; i++) {
                        // Each layer gets its own Begin and End, because with deferred sorting the
                        // effect is applied when the batch ends. Setting ScrollMatrix before each
                        // Begin therefore gives every layer its own scroll.
                        if(i == 3 || i == 4 ) {
                            _effect.Parameters["ScrollMatrix"].SetValue(
                              _backgrounds[i].GetScrollMatrix());

                            // The wrapping sampler lets the viewport-sized source rectangle tile
                            // the texture.
                            spriteBatch.Begin(SpriteSortMode.Deferred, null, SamplerState.LinearWrap,
                              null, null, _effect, m);
                            spriteBatch.Draw(_backgrounds[i].Texture,
                              GraphicsDevice.Viewport.Bounds,
                              GraphicsDevice.Viewport.Bounds,
                              new Color(StarAlpha, StarAlpha,
                                StarAlpha, StarAlpha));

                            spriteBatch.End();
                        }

                        // Cloud layers use the same drawing as the stars, tinted by CloudAlpha
                        // instead.
                        if(i == 0 || i ==1 || i ==2) {
                            _effect.Parameters["ScrollMatrix"].SetValue(
                              _backgrounds[i].GetScrollMatrix());

                            spriteBatch.Begin(SpriteSortMode.Deferred, null, SamplerState.LinearWrap,
                              null, null, _effect, m);
                            spriteBatch.Draw(_backgrounds[i].Texture,
                              GraphicsDevice.Viewport.Bounds,
                              GraphicsDevice.Viewport.Bounds,
                              new Color(CloudAlpha, CloudAlpha,
                                CloudAlpha, CloudAlpha));

                            spriteBatch.End();
                        }

                    }

                    // generate the world (draw all the needed blocks)
                    generator.Draw(m, camera, font, gameTime);

                    // draw the vehicle
                    drill.Draw(camera, font, hudFont, gameTime);


                    // Water is drawn after the vehicle, so it covers it. Land particles and the
                    // HUD follow, and the HUD ends on top.
                    generator.DrawWater(camera);

                    // draw all land particles
                    generator.DrawLandParticles(gameTime, camera);

                    // draw the HUD
                    drill.DrawHUD(spriteBatch, hudFont, GraphicsDevice, camera);

                    break;
                case GameState.MenuOptions:
                    menuOptions.Draw(spriteBatch, font, GraphicsDevice);
                    break;
                case GameState.MenuSell:
                    menuSell.Draw(spriteBatch, font, GraphicsDevice);
                    break;
                case GameState.MenuBuy:
                    menuBuy.Draw(spriteBatch, font, GraphicsDevice);
                    break;
                case GameState.MenuUpgrade:
                    menuUpgrade.Draw(spriteBatch, font, GraphicsDevice);
                    break;
                case GameState.MenuDrillShop:
                    menuShop.Draw(spriteBatch, font, GraphicsDevice);
                    break;
            }

            // Draws the registered components, such as the frame rate counter, over the scene.
            base.Draw(gameTime);
        }
    }
}
