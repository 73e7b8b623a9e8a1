/*
 * Selection state; SELECTABLE, not UNSELECTED, is value zero and the default.
 */
namespace CytaZo
{
    public enum SelectedStatus {
        SELECTABLE,
        SELECTED,
        UNSELECTED
    }
}
