/*
 * Each test runs the host once from a fresh folder, with an address that has no server behind it
 * and a script of commands. It then checks the printed log. InOrder allows other lines in between,
 * so exact counts and DoesNotContain rule out lines that must not appear or repeat.
 */
using Xunit;

/// <summary>The zombie's states, driven by the scene's buttons, the animator and taps. No server: AdServer logs its error and goes on.</summary>
public class ZombieTests
{
    const string NO_SERVER = "http://127.0.0.1:9";

    static string Run(params string[] commands)
    {
        // Every test gets a new folder, so no state carries over between tests.
        return Example.Run(Example.NewFolder(), NO_SERVER, 7, commands);
    }

    [Fact]
    public void ActionLooksForTheAnimatorStateLengthThenIdles()
    {
        var output = Run("state 1", "wait 0.5", "state 0", "state 1", "wait 1.2");
        Example.InOrder(output, "look = True", "state StateAction", "state BasicState",
            "look = True", "state StateAction", "look = False", "state BasicState");
        // Only the second action gets 1.2 seconds to finish, so exactly one "look = False" means
        // the first action, cut off after 0.5 seconds, never reported it.
        Assert.Equal(1, Example.Count(output, "look = False"));
    }

    [Fact]
    public void ListeningStaysUntilTheAnimatorLeavesThroughListenOut()
    {
        // Listening must survive the 2-second wait and end only after the animator reports
        // listen_out.
        var output = Run("state 2", "wait 2", "animator listen_out", "wait 1.2");
        Example.InOrder(output, "animator listening = True", "state StateListening",
            "animator state listen_out", "!!!!!!!!", "state BasicState");
    }

    [Fact]
    public void DancesStopTheMusicThenPlayTheirClip()
    {
        // Each of the three dance states must stop the music before its own clip plays.
        var output = Run("state 3", "state 4", "state 5");
        Example.InOrder(output, "Music: stops", "Model: play arni", "Music: stops", "Model: play banana",
            "Music: stops", "Model: play dance", "state StateDance");
    }

    [Fact]
    public void OneClipStatesPlayOrCrossfadeTheirClip()
    {
        var output = Run("state 7", "state 8", "state 10", "state 11");
        Example.InOrder(output, "Zombie: play Harlem", "state StateHarlem", "Zombie: crossfade Itchi", "state StateItch",
            "Model: crossfade slapLeft", "state StateSlapLeft", "Model: crossfade slapRight", "state StateSlapRight");
        // These states play only a model clip and must not touch music at all.
        Assert.DoesNotContain("Music", output);
    }

    [Fact]
    public void FlagLoopsUntilATapThenEndsAndIdles()
    {
        var output = Run("state 6", "wait 0.5", "tap", "wait 1", "wait 3", "tap", "wait 1.2");
        Example.InOrder(output, "Music: plays flagDance (loop)", "Model: play flag_start", "state StateFlag",
            "Model: crossfade flag_loop", "Music: stops", "Model: crossfade flag_end", "state BasicState");
        // There are two taps, but the flag must end, stopping music, only once.
        Assert.Equal(1, Example.Count(output, "Music: stops"));
    }

    [Fact]
    public void MoneyCopiesTheFirstToolOnEachAction()
    {
        var output = Run("action before", "state 9", "action a", "action b");
        Example.InOrder(output, "Model: crossfade Money", "state StateMoney", "instantiated Coin(Clone)");
        // The action sent before state 9 must make no coin, so exactly two clones come from the
        // two later actions.
        Assert.Equal(2, Example.Count(output, "instantiated Coin(Clone)"));
    }
}
