/*
 * Rebinds quick-save to F11 with Keypad5 as secondary, and jump to Keypad0 with false. It then
 * builds a second KeyboardBindings through the non-public constructor to read what a new start
 * loads. Only the quick-save binding carries over, and jump stays Space. ResetToDefault in finally
 * restores F10 on the live instance.
 */
using UnityEngine;
using Xunit;
using ylands;

[Collection("Engine")]
public class KeyBindingsTests
{
    [Fact]
    public void RebindingIsSavedAndLoadedBackAndResetRestoresTheDefault()
    {
        var bindings = KeyboardBindings.Instance;
        try
        {
            Assert.Equal(KeyCode.F10, bindings.Get(ActionTrigger.QUICKSAVE).Primary.Key.AsKeyCode());

            bindings.Set(ActionTrigger.QUICKSAVE, new Keybind(KeyCode.F11, KeyCode.Keypad5));
            // Set with false, this binding must not reach the next start: the fresh instance reads
            // Space.
            bindings.Set(ActionTrigger.JUMP, new Keybind(KeyCode.Keypad0), false);
            // The bindings of the next start, made as the game makes them (it checks the version last played).
            var next = (KeyboardBindings)System.Activator.CreateInstance(typeof(KeyboardBindings), true);

            Assert.Equal(KeyCode.F11, next.Get(ActionTrigger.QUICKSAVE).Primary.Key.AsKeyCode());
            Assert.Equal(KeyCode.Keypad5, next.Get(ActionTrigger.QUICKSAVE).Secondary.Key.AsKeyCode());
            Assert.Equal(KeyCode.Space, next.Get(ActionTrigger.JUMP).Primary.Key.AsKeyCode());
        }
        finally
        {
            bindings.ResetToDefault();
        }
        // Checked after finally, so it confirms that the reset reached the live instance.
        Assert.Equal(KeyCode.F10, bindings.Get(ActionTrigger.QUICKSAVE).Primary.Key.AsKeyCode());
    }
}
