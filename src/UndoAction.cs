/// <summary>The kinds of drawing step that undo can revert.</summary>
public enum UndoAction
{
    CreateStamp,
    ChangeStamp,
    RemoveStamp,
    CreateText,
    ChangeText,
    RemoveText,
    Fill,
    Line
}
