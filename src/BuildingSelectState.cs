/// <summary>
/// Wrong is another name for WrongPosition: a building that cannot be placed shows the red grid,
/// and the OK button refuses it.
/// </summary>
public enum BuildingSelectState
{
    Normal,
    Selected,
    WrongPosition,
    Wrong = WrongPosition
}
