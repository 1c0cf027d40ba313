using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;

namespace P9_1
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        SoundEffect MySound1;
        SoundEffect MySound2;
        Song gameMusic;
        string message;
        SpriteFont MyFont;
        bool fireIsAllowed = false;

        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
            // Only these three gestures are queued; taps and other gestures are never reported by
            // ReadGesture.
            TouchPanel.EnabledGestures = GestureType.DoubleTap | GestureType.HorizontalDrag | GestureType.VerticalDrag;
            //for Phone - 30 fps
            TargetElapsedTime = TimeSpan.FromTicks(333333);
            //for Phone - save energy
            InactiveSleepTime = TimeSpan.FromSeconds(1);
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            // Set before Play so the song loops from its first run.
            MediaPlayer.IsRepeating = true;
            gameMusic = Content.Load<Song>("Music");
            MediaPlayer.Play(gameMusic);
            MySound1 = Content.Load<SoundEffect>("SoundFx1");
            MySound2 = Content.Load<SoundEffect>("SoundFx2");

            base.Initialize();
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);

            MyFont = Content.Load<SpriteFont>("MyFont");
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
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
            // Allows the game to exit
            // The phone's hardware Back key is reported as this button.
            if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed)
                this.Exit();
            // Raw touches are read only while the music is paused by a sideways drag; each new
            // finger press fires one sound, so two fingers in one frame play it twice.
            if (fireIsAllowed)
            {
                foreach (TouchLocation touch in TouchPanel.GetState())
                {
                    if (touch.State == TouchLocationState.Pressed)
                    {
                        MySound2.Play();
                    }
                }
            }

            // Drain every queued gesture each frame; a gesture left unread would be handled a
            // frame later, after the touch loop above has already run on stale state.
            while (TouchPanel.IsGestureAvailable)
            {
                GestureSample gesture = TouchPanel.ReadGesture();
                if (gesture.GestureType == GestureType.VerticalDrag)
                {
                    // Resume keeps the paused position, while Play restarts the song from the
                    // beginning; any other state, such as already playing, changes nothing.
                    if (MediaPlayer.State != MediaState.Playing)
                    {
                        if (MediaPlayer.State == MediaState.Paused)
                        {
                            MediaPlayer.Resume();
                        }
                        if (MediaPlayer.State == MediaState.Stopped)
                        {
                            MediaPlayer.Play(gameMusic);
                        }
                    }
                    // An up-down drag always ends touch firing, even when the music was already
                    // playing.
                    fireIsAllowed = false;
                }
                if (gesture.GestureType == GestureType.HorizontalDrag)
                {
                    if (MediaPlayer.State == MediaState.Playing)
                    {
                        MediaPlayer.Pause();
                        // Touch firing is switched on only when a drag actually paused playing
                        // music, so dragging while stopped leaves it off.
                        fireIsAllowed = true;
                    }
                }
                if (gesture.GestureType == GestureType.DoubleTap)
                {
                    // A double tap only stops music that is playing, so when paused or stopped no
                    // click is heard.
                    if (MediaPlayer.State == MediaState.Playing)
                    {
                        MediaPlayer.Stop();
                        // Volume is 0.3 on the 0 to 1 scale, with no pitch shift and centred pan.
                        MySound1.Play(0.3F, 0.0F, 0.0F);
                    }
                }
            }

            // Shows the player state name, such as Playing, Paused or Stopped, drawn in the
            // top-left corner.
            message = MediaPlayer.State.ToString();
            base.Update(gameTime);
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.CornflowerBlue);

            spriteBatch.Begin();
            spriteBatch.DrawString(MyFont, message, new Vector2(0, 0), Color.Red);
            spriteBatch.End();

            base.Draw(gameTime);
        }
    }
}
