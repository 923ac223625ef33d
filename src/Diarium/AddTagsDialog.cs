/*
 * Shows a dialog for choosing tags or people for the diary entry of the host DetailsActivity, and
 * saves the chosen ones when it closes. All entries are held in one SortedObservableCollection
 * that feeds the list adapter, the autocomplete suggestions and the final save. Picking an entry
 * only flips its Selected flag and calls RearrangeItem. Text typed in the box becomes a new entry
 * unless it matches an existing value without regard to case. Tags that came from the start list
 * toggle when clicked, and tags made in this dialog are removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using System.Collections.Specialized;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using AndroidX.AppCompat.App;
using MeltaRo;
using Google.Android.Material.TextField;
using Google.Android.Material.Button;
using Google.Android.Material.Dialog;
using Android.Text;
using Google.Android.Material.Chip;

namespace Diarium
{
    /// <summary>
    /// The host activity must be a DetailsActivity, because both the suggestion setup and the save
    /// read its Entry.
    /// </summary>
    public class AddTagsDialog : AndroidX.Fragment.App.DialogFragment
    {
        DiaryTagType type;
        MaxHeightRecyclerView addTagsList;
        MaterialAutoCompleteTextView autoComplete;
        MaterialButton addBtn;
        TextInputLayout inputLayout;
        /// <summary>
        /// Copy of the suggestions as they were when the dialog opened. ItemClicked uses it to tell
        /// existing tags from ones added in this session.
        /// </summary>
        List<DiaryTag> dbTags;
        SortedObservableCollection<DiaryTag> suggestions;

        /// <summary>
        /// The type travels in the fragment arguments under "type", so OnCreateDialog can read it
        /// back even after the fragment is recreated.
        /// </summary>
        public static AddTagsDialog NewInstance(DiaryTagType type)
        {
            var args = new Bundle(1);
            args.PutInt("type", (int)type);
            return new AddTagsDialog { Arguments = args };
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            type = (DiaryTagType)Arguments.GetInt("type");

            View view = LayoutInflater.From(Activity).Inflate(Resource.Layout.add_tags, null);

            inputLayout = view.FindViewById<TextInputLayout>(Resource.Id.textInput);
            inputLayout.Hint = Tools.GetString(type == DiaryTagType.Tag ? Resource.String.tags : Resource.String.people);

            var sortBtn = view.FindViewById<MaterialButton>(Resource.Id.sortBtn);
            addBtn = view.FindViewById<MaterialButton>(Resource.Id.addBtn);
            addBtn.Click += (s, e) => AddTag();
            sortBtn.Click += SortBtn_Click;
            addBtn.Checkable = sortBtn.Checkable = false;

            autoComplete = view.FindViewById<MaterialAutoCompleteTextView>(Resource.Id.autoComplete);
            // A threshold of 0 lets the dropdown open without a minimum number of typed
            // characters.
            autoComplete.Threshold = 0;
            autoComplete.TextChanged += AutoComplete_TextChanged;
            // The dropdown only lists Value strings taken from suggestions, so this exact-match
            // lookup finds the clicked tag. A null result is ignored by SelectTag.
            autoComplete.ItemClick += (s, e) => SelectTag(suggestions.FirstOrDefault(x => x.Value == autoComplete.Text));
            autoComplete.EditorAction += AutoComplete_EditorAction;

            suggestions = Helper.InitTagSuggestions((Activity as DetailsActivity).Entry, type);
            dbTags = suggestions.ToList();

            addTagsList = view.FindViewById<MaxHeightRecyclerView>(Resource.Id.addTagsList);
            addTagsList.SetAdapter(new AddTagAdapter(suggestions, ItemClicked));
            suggestions.CollectionChanged += Suggestions_CollectionChanged;

            Tools.FocusTextView(autoComplete);

            // Pressing OK first commits any text still in the box, then saves every selected tag.
            return Tools.SetNegativeButton(new MaterialAlertDialogBuilder(Activity)
                .SetTitle(type == DiaryTagType.Tag ? Resource.String.dialogTitleTag : Resource.String.dialogTitlePerson)
                .SetView(view), Resource.String.cancel)
                .SetPositiveButton(Resource.String.ok, (se, ev) => AddTags())
                .Create();
        }

        private void SortBtn_Click(object sender, System.EventArgs e)
        {
            Tools.ShowContextMenu(Activity, sender as Button, Resource.Menu.universal_menu, null, (s, c) =>
            {
                Settings.TagSorting = c.Item.ItemId == Resource.Id.sortFreq ? TagSorting.ByOccurrences : TagSorting.ByValue;
                // Loops over a copy so RearrangeItem can move items in the collection without
                // disturbing the loop.
                suggestions.ToList().ForEach(suggestions.RearrangeItem);
            });
        }

        private void SelectTag(DiaryTag tag)
        {
            if (tag == null)
            {
                return;
            }

            tag.Selected = true;
            tag.RaisePropertyChanged(nameof(tag.Selected));
            suggestions.RearrangeItem(tag);
            // Clearing the text fires AutoComplete_TextChanged, which disables the add button and
            // empties the dropdown.
            autoComplete.Text = string.Empty;
        }

        private void AutoComplete_EditorAction(object sender, TextView.EditorActionEventArgs e)
        {
            if (!Tools.EnterClicked(e))
            {
                return;
            }

            e.Handled = true;

            // Enter with text adds that tag and leaves the dialog open. Enter on an empty box
            // saves and closes, like OK.
            if (!string.IsNullOrWhiteSpace(autoComplete.Text))
                AddTag();
            else
            {
                AddTags();
                DismissAllowingStateLoss();
            }
        }

        private void AddTag()
        {
            string newTag = autoComplete.Text;
            // The match ignores case, so typing "work" when "Work" exists selects "Work" and does
            // not create a second tag. Blank text that matches nothing is dropped.
            var tag = suggestions.FirstOrDefault(x => x.Value.Equals(newTag, System.StringComparison.OrdinalIgnoreCase));
            if (tag != null)
            {
                SelectTag(tag);
            }
            else if (!string.IsNullOrWhiteSpace(newTag))
            {
                var t = DiaryTag.New(newTag, type);
                suggestions.Add(t);
                SelectTag(t);
            }
        }

        private void AddTags()
        {
            AddTag();
            DatabaseHelper.SaveTags((Activity as DetailsActivity).Entry, suggestions.Where(x => x.Selected).ToList());
        }

        private void ItemClicked(View view, int position)
        {
            DiaryTag t = suggestions[position];
            // A tag that existed before the dialog toggles. A tag created here is removed
            // outright, which also unselects it before saving.
            if (dbTags.Contains(t))
            {
                t.Selected = !t.Selected;
                t.RaisePropertyChanged(nameof(t.Selected));
                suggestions.RearrangeItem(t);
            }
            else
            {
                suggestions.Remove(t);
            }
        }

        private void Suggestions_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The offset is read before the adapter is told about the change. If the list was at
            // the top, it is pinned there so an item inserted at position 0 stays visible.
            int offset = addTagsList.ComputeVerticalScrollOffset();
            Tools.HandleCollectionChange(e, addTagsList);
            if (offset == 0)
                addTagsList.ScrollToPosition(0);
        }

        private void AutoComplete_TextChanged(object sender, TextChangedEventArgs e)
        {
            addBtn.Enabled = !string.IsNullOrWhiteSpace(autoComplete.Text);
            // Only unselected tags whose value starts with the text, case-insensitively, are
            // offered. Blank text gives an empty array, and a new adapter is built on every
            // change.
            string[] matches = string.IsNullOrWhiteSpace(autoComplete.Text) ? new string[] { } : suggestions.Where(x => !x.Selected && x.Value.StartsWith(autoComplete.Text, System.StringComparison.OrdinalIgnoreCase)).Select(x => x.Value).ToArray();
            autoComplete.Adapter = new NoFilterArrayAdapter<string>(Activity, Resource.Layout.tag_suggestion, matches);
        }
    }
}
