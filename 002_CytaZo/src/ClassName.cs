/*
 * Holds string constants that name style classes. They are grouped as labels and icons, layout and
 * flex alignment, settings rows, direction and dividers, font sizes, and state markers. Each value
 * is a const, so it is copied into calling code at compile time; after a string changes, callers
 * in other assemblies must be recompiled to see it.
 */
namespace CytaZo
{
    public static class ClassName
    {
        /// <summary>
        /// The first three names carry an "ss-" prefix; the rest do not, so callers must use each
        /// string exactly as written.
        /// </summary>
        public const string LABEL = "ss-label";
        public const string ICON = "ss-icon";
        public const string ICON_DANGER = "ss-icon-danger";

        public const string FULL_CONTAINER = "full-container";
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

        /// <summary>
        /// Primary and secondary dividers are separate classes, distinct from VERTICAL_DIVIDER
        /// above.
        /// </summary>
        public const string PRIMARY_DIVIDER = "primary-divider";
        public const string SECONDARY_DIVIDER = "secondary-divider";

        public const string FONT_SIZE_SMALL = "font-size-small";
        public const string FONT_SIZE_MEDIUM = "font-size-medium";
        public const string FONT_SIZE_LARGE = "font-size-large";

        public const string PADDING = "padding";
        public const string TRANSPARENT = "transparent";
        /// <summary>
        /// DANGER and ENABLED are state markers, meant to be added to or removed from an element
        /// rather than describing its layout.
        /// </summary>
        public const string DANGER = "danger";
        public const string ENABLED = "enabled";

        public const string HEADING_TEXT = "heading-text";
        public const string NUMBER_FIELD = "number-field";
        public const string INPUT_UPDATE_LABEL = "input-update-label";

        public const string NO_MARGIN = "no-margin";
    }
}
