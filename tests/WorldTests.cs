/*
 * Exercises the level's surroundings rather than the player's moves. It covers volume sliders kept
 * across a restart, a music object that survives reloads but is replaced by a scene with its own,
 * crossfades driven by water and by distance, portals, camera bounds, village death effects, and
 * two small classes built directly without a scene. Most tests place the player by setting
 * rb2d.position and then advance frames.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using Xunit;

public class WorldTests
{
    static float SliderValue(string path) { return Game.Find(path).GetComponent<Slider>().value; }

    [Fact]
    public void VolumeSlidersPersistAcrossAReload()
    {
        Game.Load();
        Game.Tap(Game.Jump);
        Game.Tap(Game.Pause);
        // The three sliders are set to different values so that each can be told apart after the
        // restart.
        Game.Find("Canvas/Pause/TargetVolume").GetComponent<Slider>().value = 0.3f;
        Game.Find("Canvas/Pause/PlayerVolume").GetComponent<Slider>().value = 0.4f;
        Game.Find("Music/MusicVolume").GetComponent<Slider>().value = 0.5f;
        Game.Click("Canvas/Pause/Restart");
        EngineLoop.Frames(2);
        Game.Tap(Game.Jump);
        Game.Tap(Game.Pause);

        // Each slider keeps its value and also drives its target: the controller's audio source,
        // the player's volumeRatio and the MusicVolume preference.
        Assert.Equal(0.3f, SliderValue("Canvas/Pause/TargetVolume"));
        Assert.Equal(0.3f, GameController.instance.audioSource.volume);
        Assert.Equal(0.4f, SliderValue("Canvas/Pause/PlayerVolume"));
        Assert.Equal(0.4f, Game.Player.volumeRatio);
        Assert.Equal(0.5f, SliderValue("Music/MusicVolume"));
        Assert.Equal(0.5f, PlayerPrefs.GetFloat("MusicVolume"));
    }

    [Fact]
    public void MusicKeepsPlayingAcrossAReloadAndStopsInAnotherScene()
    {
        Game.Load();
        MusicMixerBehaviour music = Object.FindObjectOfType<MusicMixerBehaviour>();
        AudioSource source = music.GetComponent<AudioSource>();
        Assert.True(source.isPlaying);
        Assert.Contains(source.clip, music.audioResources);

        Game.Tap("<Keyboard>/space");
        Game.Tap("<Keyboard>/f4");
        EngineLoop.Frame();
        Assert.True(source.isPlaying);
        // The surviving music object is the only MusicBehaviour left, and the waterfall and easter
        // egg handlers point at it rather than at a copy.
        Assert.Same(music, Object.FindObjectsOfType<MusicBehaviour>().Single());
        Assert.Same(source, Object.FindObjectOfType<WaterfallMusicHandler>().normalMusic);
        Assert.Same(music, Object.FindObjectOfType<EasterEggMusic>().musicController);

        GameController.instance.backToMenu();
        EngineLoop.Frames(2);
        // Going back to the menu stops the music within two frames.
        Assert.False(source.isPlaying);
    }

    [Fact]
    public void AnotherSceneWithItsOwnMusicPlaysItAndDropsTheOldPlayer()
    {
        Game.Load();
        GameObject oldMusic = Object.FindObjectOfType<MusicMixerBehaviour>().gameObject;
        // The registered scene builds its own music object, with one clip and a slider, so loading
        // it must start that music.
        EngineLoop.RegisterScene("Forest", () =>
        {
            GameObject music = new GameObject("ForestMusic");
            music.AddComponent<AudioSource>();
            MusicMixerBehaviour mixer = music.AddComponent<MusicMixerBehaviour>();
            mixer.audioResources = new[] { new AudioClip { name = "theme_foret" } };
            mixer.volumeSlider = new GameObject("MusicVolume").AddComponent<Slider>();
        });
        UnityEngine.SceneManagement.SceneManager.LoadScene("Forest");
        EngineLoop.Frames(2);

        // Unity's overloaded == reports a destroyed object as null while the C# reference itself
        // is not null, so Assert.Null would not work here.
        Assert.True(oldMusic == null);
        Assert.True(Object.FindObjectOfType<MusicMixerBehaviour>().GetComponent<AudioSource>().isPlaying);
    }

    [Fact]
    public void MagicWaterPushesUpAndCrossfadesTheMusic()
    {
        Game.Load();
        WaterfallMusicHandler waterfall = Object.FindObjectOfType<WaterfallMusicHandler>();
        Game.Tap(Game.Jump);
        // x 43 is inside the magic water; after 20 frames the state flag is set, the player rises
        // and the drowned music is at full volume.
        Game.Player.rb2d.position = new Vector2(43, 0.81f);
        EngineLoop.Frames(20);

        Assert.True((Game.Player.getPhysicState() & PhysicsBehaviour.States.MagicWater) != 0);
        Assert.True(Game.Player.velocity.y > 0);
        Assert.True(waterfall.drownedMusic.volume >= 1f);
        // Back at x 20, out of the water, the state clears and the drowned music fades to silence.
        Game.Player.rb2d.position = new Vector2(20, 0.81f);
        EngineLoop.Frames(20);
        Assert.Equal(PhysicsBehaviour.States.None, Game.Player.getPhysicState());
        Assert.True(waterfall.drownedMusic.volume <= 0f);
    }

    [Fact]
    public void EasterEggMusicCrossfadesWithTheDistance()
    {
        Game.Load();
        EasterEggMusic easterEgg = Object.FindObjectOfType<EasterEggMusic>();
        Assert.Equal(0f, easterEgg.normalSource.volume);
        Assert.Equal(1f, easterEgg.easterSource.volume);

        Game.Player.rb2d.position = new Vector2(35, 0.81f);
        EngineLoop.Frame();
        // Normal volume is the distance from (-10, -4), less 15, over the 45-unit range from 15 to
        // 60. At about (35, 0.81) the distance is about 45.26, so normal is about 0.672 and the
        // easter egg music about 0.328.
        float normal = (Vector2.Distance(new Vector2(-10, -4), Game.Player.rb2d.position) - 15) / (60 - 15);
        Assert.Equal(normal, easterEgg.normalSource.volume, 4);
        Assert.Equal(1 - normal, easterEgg.easterSource.volume, 4);
    }

    [Fact]
    public void PortalSendsThePlayerOutOfTheOtherWithItsSpeed()
    {
        Game.Load();
        Game.Tap(Game.Jump);
        Game.Player.rb2d.position = new Vector2(21, 0.81f);
        InputSystem.Press(Game.Right);
        // From x 21, holding right reaches the portal and comes out left of x 0 within 120 frames.
        Assert.True(Game.Until(() => Game.Player.rb2d.position.x < 0, 120));
        InputSystem.Release(Game.Right);
        Vector2 exit = Game.Player.rb2d.position;
        float speed = Game.Player.velocity.x;
        SpriteRenderer sprite = Game.Player.characterSprite.GetComponent<SpriteRenderer>();
        Assert.Equal(-3, exit.x);
        Assert.True(exit.y > 7, "pushed out above the exit portal: " + exit);
        Assert.True(speed > 5);
        // The player leaves the exit at x -3, above it, still moving right faster than 5, and
        // hidden at alpha 0.
        Assert.Equal(0f, sprite.color.a);

        EngineLoop.Frames(30);
        // Thirty frames later the sprite is fully visible again, the player has moved on, and the
        // camera has followed.
        Assert.Equal(1f, sprite.color.a);
        Assert.True(Game.Player.rb2d.position.x > exit.x);
        Assert.True(Object.FindObjectOfType<Camera>().transform.position.x < 0);
    }

    [Fact]
    public void PortalKeepsItsPlayerWhenAnotherEntersDuringTheSequence()
    {
        Game.Load();
        Game.Tap(Game.Jump);
        Player first = Game.Player;
        first.rb2d.position = new Vector2(23, 0.81f);
        InputSystem.Press(Game.Right);
        // physicsEnabled turning false marks the start of the portal sequence for this player.
        Assert.True(Game.Until(() => !first.physicsEnabled, 60));
        InputSystem.Release(Game.Right);

        // The clone is made during the sequence; the portal must still send out the first player
        // and leave the clone where it was made.
        Player second = Object.Instantiate(first.gameObject).GetComponent<Player>();
        Assert.True(Game.Until(() => first.physicsEnabled, 60));
        Assert.True(first.rb2d.position.x < 0, "sent out of the other portal: " + first.rb2d.position);
        Assert.True(second.rb2d.position.x > 20);
    }

    [Fact]
    public void CameraKeepsInsideItsBoundsAndEasesWhenTheBoundChanges()
    {
        Game.Load();
        EngineLoop.Frame();
        CameraBehaviour cameraBehaviour = Object.FindObjectOfType<CameraBehaviour>();
        Assert.Equal(Game.Player.rb2d.position.x, cameraBehaviour.transform.position.x);
        // The camera centres on the player's x and sits 1 above the player.
        Assert.Equal(Game.Player.rb2d.position.y + 1, cameraBehaviour.transform.position.y, 4);
        Assert.True(cameraBehaviour.isPositionInBounds(new Vector2(0, 2)));
        Assert.False(cameraBehaviour.isPositionInBounds(new Vector2(-2, 2)));

        // The view is orthographicSize high on each side of the centre, and aspect times that wide.
        Camera camera = cameraBehaviour.GetComponent<Camera>();
        // For example, a size of 4 and an aspect of 1.5 give a half width of 6, so the camera
        // centre is held between x -4 and x 56 by the -10 and 62 limits.
        float halfWidth = camera.orthographicSize * camera.aspect;
        Game.Player.rb2d.position = new Vector2(-5.6f, 0.81f);
        EngineLoop.Frames(2);
        Assert.Equal(-10 + halfWidth, cameraBehaviour.transform.position.x, 3);
        // Moving to x 58.5 shifts the clamp from the left limit to the right one, and two frames
        // later the camera is still between them.
        Game.Player.rb2d.position = new Vector2(58.5f, 0.81f);
        EngineLoop.Frames(2);
        float x = cameraBehaviour.transform.position.x;
        Assert.True(x > -10 + halfWidth && x < 62 - halfWidth, "easing: " + x);
        EngineLoop.Frames(60);
        Assert.Equal(62 - halfWidth, cameraBehaviour.transform.position.x, 3);
    }

    [Fact]
    public void VillageFXShowsItsVillageAndEndsWithItsAnimation()
    {
        Game.Load(village: "wilwar");
        // The death effect of a Target is spawned in a wilwar level.
        GameObject fx = Object.Instantiate(Object.FindObjectOfType<Target>().deathFX);
        EngineLoop.Frame();

        // Only the handler for the loaded village is present.
        Assert.Equal(new[] { "wilwar_death" }, fx.GetComponentsInChildren<FXEventHandler>().Select(h => h.name));
        EngineLoop.Frames(20);
        // The effect destroys itself once its animation ends within 20 frames.
        Assert.True(fx == null);
    }

    [Fact]
    public void StateMachineIdentifierSetsAndResetsTheStateMachine()
    {
        Animator animator = new GameObject("Sprite").AddComponent<Animator>();
        StateMachineIdentifier identifier = ScriptableObject.CreateInstance<StateMachineIdentifier>();
        identifier.stateIdentifier = 3;

        StateMachineIdentifier next = ScriptableObject.CreateInstance<StateMachineIdentifier>();
        next.stateIdentifier = 5;

        identifier.OnStateEnter(animator, new AnimatorStateInfo(), 0);
        Assert.Equal(3, animator.GetInteger("CurrentStateMachine"));
        // A transition enters the next machine before it exits the first.
        next.OnStateEnter(animator, new AnimatorStateInfo(), 0);
        // The first machine's exit leaves 5 in place, and only the exit of the machine whose value
        // is set clears it to 0.
        identifier.OnStateExit(animator, new AnimatorStateInfo(), 0);
        Assert.Equal(5, animator.GetInteger("CurrentStateMachine"));
        next.OnStateExit(animator, new AnimatorStateInfo(), 0);
        Assert.Equal(0, animator.GetInteger("CurrentStateMachine"));
    }

    [Fact]
    public void WheatTileAlwaysDrawsItsWheatSprite()
    {
        WheatTile tile = ScriptableObject.CreateInstance<WheatTile>();
        tile.sprite = new Sprite();
        tile.wheatSprite = new Sprite();
        TileData data = new TileData();

        // With both sprites set, the tile draws wheatSprite rather than sprite, even with a null
        // tilemap.
        tile.GetTileData(new Vector3Int(0, 0, 0), null, ref data);
        Assert.Same(tile.wheatSprite, data.sprite);
    }
}
