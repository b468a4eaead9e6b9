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
            bindings.Set(ActionTrigger.JUMP, new Keybind(KeyCode.Keypad0), false);
            bindings.ReloadFromPreferences();

            Assert.Equal(KeyCode.F11, bindings.Get(ActionTrigger.QUICKSAVE).Primary.Key.AsKeyCode());
            Assert.Equal(KeyCode.Keypad5, bindings.Get(ActionTrigger.QUICKSAVE).Secondary.Key.AsKeyCode());
            Assert.Equal(KeyCode.Space, bindings.Get(ActionTrigger.JUMP).Primary.Key.AsKeyCode());
        }
        finally
        {
            bindings.ResetToDefault();
        }
        Assert.Equal(KeyCode.F10, bindings.Get(ActionTrigger.QUICKSAVE).Primary.Key.AsKeyCode());
    }
}
