using System.Collections.Generic;
using UnityEngine;
using Xunit;
using ylands;

public class InputFocusTests
{
    // A panel that wants the cursor while it has the input.
    sealed class Panel : InputSink
    {
        public readonly List<InputSinkFocusChange> Changes = new List<InputSinkFocusChange>();
        public bool ProcessInput(FrameInput input) { return true; }
        public bool HasCursor { get { return true; } }
        public void OnFocusChange(InputSinkFocusChange change) { Changes.Add(change); }
    }

    [Fact]
    public void PanelOnTopShowsTheCursorAndClosingItHandsInputBackToTheGame()
    {
        var focus = new GameObject("Systems").AddComponent<CInputFocus>();
        ((IOrderlyInitialized)focus).OIAwake();
        try
        {
            var game = focus.Current;
            Assert.IsType<DefaultModeInputSink>(game);

            var panel = new Panel();
            focus.PushSink(panel);
            Assert.True(Cursor.visible);
            Assert.Equal(CursorLockMode.None, Cursor.lockState);

            focus.PopSink(panel);
            Assert.Same(game, focus.Current);
            Assert.False(Cursor.visible);
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
            Assert.Equal(new[] { InputSinkFocusChange.GAINED, InputSinkFocusChange.LOST }, panel.Changes.ToArray());
        }
        finally
        {
            ((IOrderlyInitialized)focus).OIDestroy();
            Object.DestroyImmediate(focus.gameObject);
        }
    }
}
