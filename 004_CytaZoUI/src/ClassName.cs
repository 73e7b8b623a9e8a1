/*
 * Declares the enums for menu state, selection status and window size, plus a static table of USS
 * class-name strings that the UI code uses instead of literals. WindowSize values come from
 * WindowSizeEmitter, one per screen axis, and WindowPanel reads them to choose between the
 * SMALL_WINDOW and FULL_CONTAINER classes below.
 */
namespace CytaZo.UI
{
    public enum MenuState
    {
        ANALYTICS, EARLY_ACCESS, EULA, MAIN
    }

    public enum SelectedStatus
    {
        SELECTABLE, SELECTED, UNSELECTED
    }

    /// <summary>
    /// Each screen axis is classified on its own, so a size is a (width, height) pair of these
    /// values.
    /// </summary>
    public enum WindowSize
    {
        SMALL, NORMAL
    }

    public static class ClassName
    {
        public const string LABEL = "ss-label";
        public const string ICON = "ss-icon";
        public const string ICON_DANGER = "ss-icon-danger";
        /// <summary>
        /// WindowPanel adds this to its panel when built with shouldForceFullSize, and otherwise
        /// turns it on whenever either axis is SMALL.
        /// </summary>
        public const string FULL_CONTAINER = "full-container";
        /// <summary>
        /// WindowPanel always sets this class to the opposite of FULL_CONTAINER, so exactly one of
        /// the two is on after each size update.
        /// </summary>
        public const string SMALL_WINDOW = "small-window";
        public const string FLEX_GROW = "flex-grow";
        public const string SPACE_BETWEEN = "space-between";
        public const string SPACE_AROUND = "space-around";
        public const string FLEX_END = "flex-end";
        public const string CONFIG_OPTION = "config-option";
        public const string SETTINGS_TOGGLE = "settings-toggle";
        public const string SETTINGS_OPTION = "settings-option";
        public const string SETTINGS_LABEL = "settings-label";
        public const string INDENTED_SETTING = "indented-setting";
        public const string DIRECTION_ROW = "direction-row";
        public const string DIRECTION_COLUMN = "direction-column";
        public const string VERTICAL_DIVIDER = "vertical-divider";
        public const string PRIMARY_DIVIDER = "primary-divider";
        public const string SECONDARY_DIVIDER = "secondary-divider";
        public const string FONT_SIZE_SMALL = "font-size-small";
        public const string FONT_SIZE_MEDIUM = "font-size-medium";
        public const string FONT_SIZE_LARGE = "font-size-large";
        public const string PADDING = "padding";
        public const string TRANSPARENT = "transparent";
        public const string DANGER = "danger";
        public const string ENABLED = "enabled";
        public const string HEADING_TEXT = "heading-text";
        public const string NUMBER_FIELD = "number-field";
        public const string INPUT_UPDATE_LABEL = "input-update-label";
        public const string NO_MARGIN = "no-margin";
        public const string HALF_OPACITY = "half-opacity";
        public const string COLLAPSIBLE = "collapsible";
    }
}
