/*
 * The states of a skill button; Normalized returns a button to its last set state.
 */
public enum GuiActionState
{
    Enable,
    Disable,
    Selected,
    Blocked,
    Normalized
}
