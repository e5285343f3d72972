/// <summary>
/// The game's dialogs, each the index of its object in AllDialogs.dialogs.
/// </summary>
public enum DialogType
{
    LifeFull
}
