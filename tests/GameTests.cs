/*
 * Drives Game1 frame by frame in xUnit tests, feeding it touches through PhoneInput.Touch and
 * checking the results through MediaPlayer's state, the back buffer and the list of sound
 * instances that MonoGame is playing. Each helper that touches the screen runs one frame after
 * each touch, so the game's Update reads that touch. MediaPlayer and the sound pool are static and
 * shared by every game, so the tests run one at a time and each game is disposed before the next
 * starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;
using P9_1;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
    /// <summary>
    /// Covers both the static pool fields and the instance field _effect, so one set of flags
    /// serves every reflection lookup below.
    /// </summary>
    const BindingFlags Internal = BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
    /// <summary>
    /// This is the pool's own live list, so every read sees the instances playing at that moment.
    /// </summary>
    static readonly List<SoundEffectInstance> playing = (List<SoundEffectInstance>)typeof(SoundEffect).Assembly
        .GetType("Microsoft.Xna.Framework.Audio.SoundEffectInstancePool").GetField("_playingInstances", Internal).GetValue(null);
    static readonly FieldInfo effect = typeof(SoundEffectInstance).GetField("_effect", Internal);

    [DllImport("libSDL2-2.0.so.0")]
    static extern int SDL_PushEvent(byte[] sdlEvent);

    /// <summary>
    /// Runs two frames before any test input is sent.
    /// </summary>
    static Game1 Start()
    {
        Game1 game = new Game1();
        game.RunOneFrame();
        game.RunOneFrame();
        return game;
    }

    static int Played(Game1 game, string asset)
    {
        SoundEffect sound = game.Content.Load<SoundEffect>(asset);
        // Compares by reference, which works because the content manager returns the already
        // loaded SoundEffect for a repeated asset name.
        return playing.Count(instance => effect.GetValue(instance) == sound);
    }

    static void Press(Game1 game, int id, TouchLocationState state, float x, float y)
    {
        PhoneInput.Touch(id, state, new Vector2(x, y));
        game.RunOneFrame();
    }

    /// <summary>
    /// Takes three frames, from (300,200) to (300+dx,200+dy); a drag of (120,10) is mostly
    /// sideways, and (0,120) is straight down.
    /// </summary>
    static void Drag(Game1 game, float dx, float dy)
    {
        Press(game, 1, TouchLocationState.Pressed, 300, 200);
        Press(game, 1, TouchLocationState.Moved, 300 + dx, 200 + dy);
        Press(game, 1, TouchLocationState.Released, 300 + dx, 200 + dy);
    }

    /// <summary>
    /// Two press and release pairs at one point, each step a frame apart.
    /// </summary>
    static void DoubleTap(Game1 game)
    {
        Press(game, 1, TouchLocationState.Pressed, 100, 100);
        Press(game, 1, TouchLocationState.Released, 100, 100);
        Press(game, 1, TouchLocationState.Pressed, 100, 100);
        Press(game, 1, TouchLocationState.Released, 100, 100);
    }

    [Fact]
    public void StartPlaysLoopingMusicAndDrawsStateInRed()
    {
        using (Game1 game = Start())
        {
            Assert.Equal(MediaState.Playing, MediaPlayer.State);
            Assert.True(MediaPlayer.IsRepeating);
            int width = game.GraphicsDevice.PresentationParameters.BackBufferWidth;
            Color[] screen = new Color[width * game.GraphicsDevice.PresentationParameters.BackBufferHeight];
            game.GraphicsDevice.GetBackBufferData(screen);
            // The index is row * width + column, so this reads the pixel at column 400, row 240,
            // which must show the clear colour.
            Assert.Equal(Color.CornflowerBlue, screen[240 * width + 400]);
            // Red must appear within the top 25 rows and the left 80 columns, and nowhere below
            // those rows.
            Assert.Contains(screen.Take(25 * width).Where((c, i) => i % width < 80), c => c == Color.Red);
            Assert.DoesNotContain(screen.Skip(25 * width), c => c == Color.Red);
        }
    }

    [Fact]
    public void SidewaysDragPausesAndEachNewPressFires()
    {
        using (Game1 game = Start())
        {
            Drag(game, 120, 10);
            Assert.Equal(MediaState.Paused, MediaPlayer.State);
            Press(game, 2, TouchLocationState.Pressed, 50, 50);
            Assert.Equal(1, Played(game, "SoundFx2"));
            Press(game, 2, TouchLocationState.Moved, 55, 50);
            Assert.Equal(1, Played(game, "SoundFx2"));
            // This touch gets no frame of its own, so the next frame sees touches 3 and 4
            // together, and the count goes from 1 to 3.
            PhoneInput.Touch(3, TouchLocationState.Pressed, new Vector2(200, 50));
            Press(game, 4, TouchLocationState.Pressed, 400, 50);
            Assert.Equal(3, Played(game, "SoundFx2"));
        }
    }

    [Fact]
    public void DoubleTapStopsPlayingMusicOnlyAndDragWhileStoppedLeavesFiringOff()
    {
        using (Game1 game = Start())
        {
            Drag(game, 120, 0);
            DoubleTap(game);
            Assert.Equal(MediaState.Paused, MediaPlayer.State);
            // The double tap comes while the music is paused, so neither the stop nor its sound
            // happens.
            Assert.Equal(0, Played(game, "SoundFx1"));
        }
        using (Game1 game = Start())
        {
            DoubleTap(game);
            Assert.Equal(MediaState.Stopped, MediaPlayer.State);
            Assert.Equal(1, Played(game, "SoundFx1"));
            // While the music is stopped, a sideways drag neither pauses it nor lets a new press
            // fire.
            Drag(game, -120, 0);
            Press(game, 2, TouchLocationState.Pressed, 50, 50);
            Assert.Equal(MediaState.Stopped, MediaPlayer.State);
            Assert.Equal(0, Played(game, "SoundFx2"));
        }
    }

    [Fact]
    public void UpDownDragResumesOrRestartsAndEndsFiring()
    {
        using (Game1 game = Start())
        {
            Drag(game, 120, 0);
            Drag(game, 0, 120);
            Assert.Equal(MediaState.Playing, MediaPlayer.State);
            int fired = Played(game, "SoundFx2");
            Press(game, 2, TouchLocationState.Pressed, 50, 50);
            Assert.Equal(fired, Played(game, "SoundFx2"));
            Press(game, 2, TouchLocationState.Released, 50, 50);
            DoubleTap(game);
            Drag(game, 0, -120);
            Assert.Equal(MediaState.Playing, MediaPlayer.State);
        }
    }

    [Fact]
    public void HoldingBackThroughTheStandInEndsRun()
    {
        using (Game1 game = new Game1())
        {
            game.Components.Add(new PhoneInput(game));
            // Run deletes, as it ends, the GL contexts of the games that earlier tests disposed,
            // whose windows are gone; only one game runs in the program itself.
            ((List<IntPtr>)typeof(GraphicsDevice).GetField("_disposeContexts", Internal).GetValue(null)).Clear();
            // SDL_KEYDOWN for the Escape key (keysym.sym 27); Run returns only when Game1 exits.
            byte[] escape = new byte[56];
            // Event type at offset 0, key state at offset 12 and keysym.sym at offset 20, within
            // the 56 bytes of an SDL_Event.
            BitConverter.GetBytes(0x300).CopyTo(escape, 0);
            escape[12] = 1;
            BitConverter.GetBytes(27).CopyTo(escape, 20);
            SDL_PushEvent(escape);
            game.Run();
        }
    }
}
