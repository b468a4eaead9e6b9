using UnityEngine;
using Xunit;
using ylands;

[Collection("Engine")]
public class GamepadBindingsTests
{
    // With the gamepad the active controller, its A button (joystick button 0) is the jump; a rebinding to another
    // pad button is kept in the preferences apart from the keyboard's, and a keyboard key is no pad binding.
    [Fact]
    public void PadButtonTriggersItsActionAndARebindingIsKept()
    {
        var bindings = GamepadBindings.Instance;
        bool made = CSingleton<CControls>.Instance == null;
        var controls = made ? new GameObject("CControls").AddComponent<CControls>() : CSingleton<CControls>.Instance;
        // The panels of this scene that follow the controller (a scene load clears those of the scene before).
        var panels = CControls.OnControllerTypeChanged;
        CControls.OnControllerTypeChanged = () => { };
        try
        {
            controls.MakeControllerActive(ControllerType.GAMEPAD);
            Input.SetKey(KeyCode.JoystickButton0, true);
            EngineLoop.Step(0.1f);
            Assert.True(CControls.IsATPressed(ActionTrigger.JUMP));
            Assert.False(bindings.IsValidBindingCode(ActionTrigger.JUMP, new AbstractKeyCode(KeyCode.Space)));

            bindings.Set(ActionTrigger.JUMP, new Keybind(KeyCode.JoystickButton3));
            bindings.ReloadFromPreferences();

            Assert.Equal(KeyCode.JoystickButton3, bindings.Get(ActionTrigger.JUMP).Primary.Key.AsKeyCode());
            Assert.Equal(KeyCode.Space, KeyboardBindings.Instance.Get(ActionTrigger.JUMP).Primary.Key.AsKeyCode());
        }
        finally
        {
            Input.SetKey(KeyCode.JoystickButton0, false);
            bindings.ResetToDefault();
            controls.MakeControllerActive(ControllerType.KEYBOARD);
            CControls.OnControllerTypeChanged = panels;
            if (made)
                Object.DestroyImmediate(controls.gameObject);
        }
        Assert.Equal(KeyCode.JoystickButton0, bindings.Get(ActionTrigger.JUMP).Primary.Key.AsKeyCode());
    }

    // The Controls panel's reset brings back the default modifier too: a jump rebound to the left trigger and A is A alone again.
    [Fact]
    public void ResetToDefaultDropsARebindingsModifier()
    {
        var bindings = GamepadBindings.Instance;
        var rebound = new Keybind(KeyCode.JoystickButton0);
        rebound.Primary.Modifier = KeybindKeyModifier.LeftTrigger;
        bindings.Set(ActionTrigger.JUMP, rebound);

        bindings.ResetToDefault();

        Assert.False(bindings.Get(ActionTrigger.JUMP).Primary.Modifier.IsValid);
    }
}
