namespace ylands.editor {

  /// <summary>
  /// Result codes of the editor's actions' CanPerform; OK is YAction's success code 0.
  /// </summary>
  public enum EditorErrorCode {
    OK = 0,
    CANT_DO_THAT_NOW = 1,
  }
}
