/*
 * Edits one diary template: its name, heading, rich-text body, tags and default flag. OnCreate
 * loads the template whose id is in the intent, or starts a new one, and fills the fields; save
 * writes the fields back and stores them, while delete, offered only for stored templates, asks
 * for confirmation first. Back compares every field with the template and asks whether to discard
 * or save if any differ.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using Google.Android.Material.AppBar;
using Google.Android.Material.Dialog;
using Google.Android.Material.TextField;
using MeltaRo;

namespace Diarium
{
	[Activity(ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Keyboard)]
	public class TemplateActivity : AppCompatActivity
	{
		DiaryTemplate template;
		CheckBox defaultCheckbox;
		TextInputEditText nameBox;
		TextInputEditText headingBox;
		TextInputEditText tagsBox;
		RichTextView richTextView;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.template);

			// When the lookup returns null, a new, unsaved template is edited instead.
			template = DatabaseHelper.GetTemplate(Intent.GetIntExtra("templateId", 0)) ?? DiaryTemplate.New(null);
			MaterialToolbar toolbar = FindViewById<MaterialToolbar>(Resource.Id.toolbar);
			toolbar.NavigationClick += (s, e) => OnBackPressed();
			toolbar.MenuItemClick += Toolbar_MenuItemClick;
			// Delete is hidden until the template exists in the database.
			toolbar.Menu.FindItem(Resource.Id.delete).SetVisible(template.IsInDatabase);
			toolbar.Title = template.IsInDatabase ? template.Name : Tools.GetString(Resource.String.template_new);
			Color toolbarBg = Helper.GetToolbarColor(this);
			Window.SetStatusBarColor(toolbarBg);
			toolbar.SetBackgroundColor(toolbarBg);

			defaultCheckbox = FindViewById<CheckBox>(Resource.Id.defaultCheckbox);
			nameBox = FindViewById<TextInputEditText>(Resource.Id.nameBox);
			headingBox = FindViewById<TextInputEditText>(Resource.Id.headingBox);
			tagsBox = FindViewById<TextInputEditText>(Resource.Id.tagsBox);
			richTextView = FindViewById<RichTextView>(Resource.Id.richTextView);
			richTextView.SetHtml(this, template.Text);

			nameBox.Text = template.Name;
			headingBox.Text = template.Heading;
			tagsBox.Text = template.Tags;
			defaultCheckbox.Checked = template.IsDefaultTemplate;
		}

		private void Toolbar_MenuItemClick(object sender, AndroidX.AppCompat.Widget.Toolbar.MenuItemClickEventArgs e)
		{
			if (e.Item.ItemId == Resource.Id.save)
			{
				Save_Click();
			}
			else if (e.Item.ItemId == Resource.Id.delete)
			{
				Helper.ConfirmDelete(Tools.GetString(Resource.String.delete_template_question), () =>
				{
					DatabaseHelper.DeleteTemplate(template);
					// The base handler closes the screen without running this class's
					// unsaved-changes check.
					base.OnBackPressed();
				});
			}
		}

		public override void OnBackPressed()
		{
			// The body is compared as HTML produced by the editor, so any change in that output
			// counts as a change.
			if (nameBox.Text == template.Name
				&& headingBox.Text == template.Heading
				&& richTextView.GetHtml() == template.Text
				&& tagsBox.Text == template.Tags
				&& defaultCheckbox.Checked == template.IsDefaultTemplate)
			{
				base.OnBackPressed();
				return;
			}

			new MaterialAlertDialogBuilder(this).SetTitle(Resource.String.template_discard_title).SetMessage(Resource.String.template_discard)
				.SetNegativeButton(Resource.String.discard, (se, ev) => base.OnBackPressed())
				.SetPositiveButton(Resource.String.save, (se, ev) => Save_Click()).Show();
		}

		private void Save_Click()
		{
			template.Name = nameBox.Text;
			template.Heading = headingBox.Text;
			template.Text = richTextView.GetHtml();
			template.Tags = tagsBox.Text;
			// The default flag is passed to the database call instead of being set on the template
			// here.
			DatabaseHelper.AddOrUpdateTemplate(template, defaultCheckbox.Checked);
			// Closes through the base handler, skipping the change check in the override.
			base.OnBackPressed();
		}

		public override void OnWindowFocusChanged(bool hasFocus)
		{
			base.OnWindowFocusChanged(hasFocus);
			// Each window focus change is forwarded to the rich text view's layout handler.
			richTextView.OnGlobalLayout();
		}
	}
}
