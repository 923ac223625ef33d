/*
 * Edits the name and color of a tag loaded by the id stored in the arguments, saves both through
 * DatabaseHelper.RenameTag and asks the host screen to reload. Tapping the color field opens a
 * ColorDialog whose choice comes back through OnColorSelected, and the field's end icon clears the
 * color through OnClick. The name is saved by the Save button or by the enter key. If the tag is
 * not found, a new DiaryTag with id 0 is used and the dialog dismisses itself in SetupDialog.
 */
using Android.App;
using Android.Content.Res;
using Android.OS;
using AndroidX.Fragment.App;
using Google.Android.Material.Dialog;
using Google.Android.Material.TextField;
using System;
using static MeltaRo.Tools;

namespace Diarium;

public class EditTagDialog : DialogFragment, ColorDialog.IOnColorSelectedListener, Android.Views.View.IOnClickListener
{
    private TextInputLayout colorPickerWrapper;
    private TextInputEditText tagName;
    private DiaryTag tag;
    private string color;

    public static EditTagDialog NewInstance(DiaryTag tag)
    {
        Bundle args = new(1);
        args.PutLong("tagId", tag.DiaryTagId);

        return new EditTagDialog
        {
            Arguments = args
        };
    }

    public override Dialog OnCreateDialog(Bundle savedInstanceState)
    {
        Android.Views.View view = Android.Views.LayoutInflater.From(Activity).Inflate(Resource.Layout.dialog_edit_tag, null);

        // A missing tag yields a new DiaryTag whose id is 0, which SetupDialog checks.
        tag = DatabaseHelper.FindTag(Arguments.GetLong("tagId")) ?? new DiaryTag();

        Google.Android.Material.TextField.MaterialAutoCompleteTextView field = view.FindViewById<MaterialAutoCompleteTextView>(Resource.Id.edit_tag_color);

        colorPickerWrapper = view.FindViewById<TextInputLayout>(Resource.Id.edit_tag_color_wrapper);
        colorPickerWrapper.SetEndIconOnClickListener(this);

        field.Click += (s, e) =>
        {
            // Opened as a child fragment with this dialog as its listener, passing the current
            // color.
            ColorDialog colorDialog = ColorDialog.NewInstance(5, ColorPickerPalette.ToArray(), color, Resource.String.choose_color, true);
            colorDialog.SetOnColorSelectedListener(this);
            colorDialog.ShowAllowStateLoss(ChildFragmentManager, "color");
        };

        // Must run after colorPickerWrapper is assigned, because OnColorSelected sets its icons;
        // it shows the tag's saved color.
        OnColorSelected(tag.Color);

        tagName = view.FindViewById<TextInputEditText>(Resource.Id.edit_tag_name);
        tagName.Text = tag.Value;
        tagName.RequestFocus();
        tagName.SelectAll();
        // Enter saves and closes directly, doing what the Save button does.
        tagName.EditorAction += (se, ev) =>
        {
            if (EnterClicked(ev))
            {
                EditTag();
                DismissAllowingStateLoss();
            }
        };
        FocusTextView(tagName);

        return new MaterialAlertDialogBuilder(Context).SetTitle(Resource.String.dialog_edit_tag_title).SetView(view)
            .SetNegativeButton(Resource.String.cancel)
            .SetPositiveButton(Resource.String.save, (se, ev) => EditTag()).Create();
    }

    public override void SetupDialog(Dialog dialog, int style)
    {
        base.SetupDialog(dialog, style);

        if (tag.DiaryTagId == 0)
        {
            // edge case: tag gets deleted somewhere else while dialog is open,
            // so never show empty
            DismissAllowingStateLoss();
        }
    }

    public void OnClick(Android.Views.View v)
    {
        OnColorSelected(null);
    }

    private void EditTag()
    {
        // What reloads depends on the host: a MainActivity showing the tag overview reloads that
        // tab, and a DetailsActivity reloads the tag; other hosts get no refresh.
        DatabaseHelper.RenameTag(tag, tagName.Text, color);

        ((Context as MainActivity)?.CurrentFragment as TagOverviewFragment)?.ReloadTab();
        (Context as DetailsActivity)?.ReloadTag(tag);
    }

    /// <summary>
    /// A null color hides the clear icon and shows a cancel icon in the default start-icon tint
    /// read from the outlined TextInputLayout style; a hex color shows a circle tinted with that
    /// color.
    /// </summary>
    public void OnColorSelected(string newColor, bool amoledChanged = false)
    {
        color = newColor;
        colorPickerWrapper.EndIconVisible = color != null;

        if (color != null)
        {
            colorPickerWrapper.SetStartIconDrawable(Resource.Drawable.ic_circle);
            colorPickerWrapper.SetStartIconTintList(ColorStateList.ValueOf(Android.Graphics.Color.ParseColor(color)));
        }
        else
        {
            colorPickerWrapper.SetStartIconDrawable(Resource.Drawable.ic_cancel);
            AndroidX.AppCompat.Widget.TintTypedArray startIconAttributes = Google.Android.Material.Internal.ThemeEnforcement
            .ObtainTintedStyledAttributes(Context, null, Resource.Styleable.TextInputLayout, Resource.Style.Widget_MaterialComponents_TextInputLayout_OutlinedBox, Resource.Style.Widget_Design_TextInputLayout,
            Resource.Styleable.TextInputLayout_startIconTint);
            colorPickerWrapper.SetStartIconTintList(Google.Android.Material.Resources.MaterialResources.GetColorStateList(Context, startIconAttributes, Resource.Styleable.TextInputLayout_startIconTint));
        }
    }
}
