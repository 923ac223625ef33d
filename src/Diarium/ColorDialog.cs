using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using Google.Android.Material.Button;
using Google.Android.Material.Color;
using Google.Android.Material.Dialog;
using Google.Android.Material.SwitchMaterial;
using MeltaRo;

namespace Diarium
{
    /// <summary>
    /// Picks an accent colour from a grid. With the colour wheel allowed, the positive button opens
    /// ColorWheelDialog, and the default and pure-black controls are hidden.
    /// </summary>
    public class ColorDialog : DialogFragment
    {
        ColorDialog.IOnColorSelectedListener listener;

        // Constant for bundling NUM_COLUMNS.
        const string NUM_COLUMNS_KEY = "num_columns";

        // Constant for bundling TITLE_RESOURCE_ID.
        const string TITLE_RESOURCE_ID = "title_id";

        // Constant for bundling COLOR_CHOICES.
        const string COLOR_CHOICES_KEY = "color_choices";

        // Constant for bundling SELECTED_COLOR.
        const string SELECTED_COLOR_KEY = "selected_color";

        /// <summary>
        /// Every argument lives in the Bundle so the choices survive recreation of the fragment.
        /// </summary>
        const string ALLOW_COLOR_WHEEL_KEY = "color_wheel";

        /**
     * Return a new dialog instance with the given number of columns, displaying the given colors as
     * options, and with the given resource as the Title.
     *
     * @param numColumns   the number of columns to display in grid
     * @param colorChoices an array of color values
     * @return a ColorDialog instance that displays the provided colors
     */
        public static ColorDialog NewInstance(
            int numColumns, string[] colorChoices, string selectedColorValue, int titleResourceId,
            bool allowColorWheel)
        {
            // Five slots, one per key below; the capacity only sizes the Bundle.
            var args = new Bundle(5);
            args.PutInt(NUM_COLUMNS_KEY, numColumns);
            args.PutInt(TITLE_RESOURCE_ID, titleResourceId);
            args.PutStringArray(COLOR_CHOICES_KEY, colorChoices);
            args.PutString(SELECTED_COLOR_KEY, selectedColorValue);
            args.PutBoolean(ALLOW_COLOR_WHEEL_KEY, allowColorWheel);

            return new ColorDialog { Arguments = args };
        }

        /**
     * Create dialog with a GridLayout of colors and an ImageView that differentiates the selected color.
     *
     * @param savedInstanceState Bundle containing the arguments associated with the instance of the
     *                           ColorDialog.
     * @return the instance of the AlertDialog that will be displayed
     */
        public override Android.App.Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            // Inflate the dialog using a LayoutInflater from the activity's context
            var rootView =
                LayoutInflater.From(Activity).Inflate(Resource.Layout.color_palette, null);

            // Get the array of colors displayed as options.
            var colorChoices = Arguments.GetStringArray(COLOR_CHOICES_KEY);

            // Null means the default colour is chosen; it is also passed unchanged to the colour
            // wheel.
            var selectedColorValue = Arguments.GetString(SELECTED_COLOR_KEY);

            var allowColorWheel = Arguments.GetBoolean(ALLOW_COLOR_WHEEL_KEY);

            var titleId = Arguments.GetInt(TITLE_RESOURCE_ID);

            // Get GridLayout from dialog's XML (color_palette.xml) after inflating it.
            var gridView = rootView.FindViewById<GridLayout>(Resource.Id.color_grid);

            // Sets the number of columns on the GridLayout to be equal to the number of columns specified in
            // the dialog fragment's args.
            gridView.ColumnCount = (Arguments.GetInt(NUM_COLUMNS_KEY));

            // An activity that implements the listener takes it here; a listener set later through
            // SetOnColorSelectedListener replaces it.
            if (Activity is IOnColorSelectedListener l)
                listener = l;

            var materialButtonDefaultColor = rootView.FindViewById<MaterialButton>(Resource.Id.color_default);
            // With no colour chosen, the default button carries the highlight icon to mark it as
            // selected.
            if (selectedColorValue == null)
                materialButtonDefaultColor.SetIconResource(Resource.Drawable.highlight_off);
            // Shown only when the platform offers dynamic colours and the wheel is off.
            materialButtonDefaultColor.Visibility = (!allowColorWheel &&
                DynamicColors.IsDynamicColorAvailable).SetVisible();

            materialButtonDefaultColor.Click += (s, e) =>
            {
                // Writing the choice back into Arguments keeps it after the dialog is recreated
                // while still open.
                Arguments.PutString(SELECTED_COLOR_KEY, null);
                listener?.OnColorSelected(null);
                DismissIfNeeded();
            };

            var switchMaterial = rootView.FindViewById<SwitchMaterial>(Resource.Id.color_amoled);
            // The pure-black switch only matters in a dark theme, so it is hidden otherwise.
            switchMaterial.Visibility = (!allowColorWheel && Helper.IsDarkTheme).SetVisible();
            switchMaterial.Checked = Settings.PitchBlackBackground;
            switchMaterial.CheckedChange += (s, e) =>
            {
                Settings.PitchBlackBackground = e.IsChecked;
                // This passes the colour captured when the dialog was built with amoledChanged
                // set, so the listener can tell a background change from a new accent.
                listener?.OnColorSelected(selectedColorValue, true);
                DismissIfNeeded();
            };

            foreach (var color in colorChoices)
            {
                // Create a layout using the color_layout.xml, that contains the ImageViews that will
                // represent the colors.
                var colorSquareLayout = LayoutInflater.From(Activity).Inflate(Resource.Layout.color_layout,
                    gridView, false) as FrameLayout;
                // The first child of color_layout has to be the ImageView.
                var colorImageView = colorSquareLayout.GetChildAt(0) as ImageView;
                // Plain string equality, so the selection only matches when the case is the same
                // as the choice.
                var selected = color == selectedColorValue;
                // With the wheel on, the choice string goes to SetColorViewValue directly;
                // otherwise it is looked up in ColorPreference.Colors, where unknown strings fall
                // back to a fixed resource.
                if (allowColorWheel)
                    colorImageView.SetColorViewValue(
                        Resource.Drawable.highlight_off, color, selected);
                else
                    ColorPreference.SetImageTint(colorImageView, color, selected);

                gridView.AddView(colorSquareLayout);
                colorSquareLayout.Click += (s, e) =>
                {
                    // Stored in Arguments for the same reason as the default button.
                    Arguments.PutString(SELECTED_COLOR_KEY, color);
                    listener?.OnColorSelected(color);
                    DismissIfNeeded();
                };
            }
            var builder = new MaterialAlertDialogBuilder(Activity)
                .SetTitle(titleId)
                .SetView(rootView);

            if (allowColorWheel)
                builder.SetPositiveButton(Resource.String.color_wheel, (s, e) =>
                {
                    var colorWheelDialog = ColorWheelDialog.NewInstance(selectedColorValue, titleId);
                    colorWheelDialog.SetOnColorSelectedListener(listener);
                    colorWheelDialog.ShowAllowStateLoss(((FragmentActivity)Context).SupportFragmentManager, "cholorWheelPicker");
                });
            else
                builder.SetPositiveButton(Resource.String.action_close);

            return builder.Create();
        }

        /// <summary>
        /// Inside SettingsActivity the dialog stays open after a pick; everywhere else any pick
        /// closes it.
        /// </summary>
        private void DismissIfNeeded()
        {
            if (!(Activity is SettingsActivity))
                DismissAllowingStateLoss();
        }

        public void SetOnColorSelectedListener(ColorDialog.IOnColorSelectedListener l)
        {
            listener = l;
        }

        /// <summary>
        /// newColor is null when the default is picked.
        /// </summary>
        public interface IOnColorSelectedListener
        {
            void OnColorSelected(string newColor, bool amoledChanged = false);
        }
    }
}
