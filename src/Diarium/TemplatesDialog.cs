using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.OS;
using AndroidX.AppCompat.App;
using Google.Android.Material.Dialog;
using AndroidX.Fragment.App;
using Android.Views;
using Android.Widget;
using Android.Content;
using Android.Graphics.Drawables;
using MeltaRo;

namespace Diarium
{
	/// <summary>
	/// A dialog letting the user select a template
	/// </summary>
	public class TemplatesDialog : AndroidX.Fragment.App.DialogFragment
	{
		List<DiaryTemplate> templates;

		/// <summary>
		/// Called after the dialog has been created
		/// </summary>
		/// <param name="savedInstanceState">Data after a state change</param>
		/// <returns>A new dialog</returns>
		public override Dialog OnCreateDialog(Bundle savedInstanceState)
		{
			View customView = LayoutInflater.From(Activity).Inflate(Resource.Layout.templates_dialog, null);
			// Union appends one unsaved template from DiaryTemplate.New as the last row. It
			// removes duplicates using DiaryTemplate's equality.
			templates = DatabaseHelper.GetTemplates().Union(new[] { DiaryTemplate.New(null) }).ToList();

			ListView templateList = customView.FindViewById<ListView>(Resource.Id.templates_list);
			templateList.Adapter = new TemplatesAdapter(Activity, templates);
			templateList.ItemClick += TemplateList_ItemClick;

			// The title depends on the host. DetailsActivity adds a template, and any other
			// activity edits one.
			return Tools.SetPositiveButton(new MaterialAlertDialogBuilder(Activity).SetView(customView)
														.SetTitle(Activity is DetailsActivity ? Resource.String.templates_add_title : Resource.String.templates_edit_title), Resource.String.tools_close)
														.Create();
		}

		/// <summary>
		/// Invoked after the user clicked on one of the templates
		/// </summary>
		/// <param name="sender">Template list</param>
		/// <param name="e">Click context</param>
		private void TemplateList_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			DiaryTemplate template = templates[e.Position];
			// Inside DetailsActivity a saved template is inserted into the entry. The unsaved row,
			// and every row in other activities, opens TemplateActivity instead.
			if (Activity is DetailsActivity details && template.IsInDatabase) details.InsertTemplate(template);
			else Activity.StartActivity(new Intent(Activity, typeof(TemplateActivity)).PutExtra("templateId", template.TemplateId));
			Dismiss();
		}
	}

	/// <summary>
	/// An adapter showing the names and images of diary templates
	/// </summary>
	public class TemplatesAdapter : ArrayAdapter<DiaryTemplate>
	{
		/// <summary>
		/// Creates a new templates adapter
		/// </summary>
		/// <param name="context">App context</param>
		/// <param name="objects">List of templates</param>
		public TemplatesAdapter(Context context, IList<DiaryTemplate> objects) : base(context, Resource.Layout.select_item_template, Resource.Id.select_calendar_item_list_text, objects) { }

		/// <summary>
		/// Creates a view for the given position
		/// </summary>
		/// <param name="position">Position in the list</param>
		/// <param name="convertView">A view to be reused</param>
		/// <param name="parent">Parent</param>
		/// <returns>A new view showing the name and the image of the template</returns>
		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			View view = base.GetView(position, convertView, parent);
			DiaryTemplate template = GetItem(position);
			// Unsaved templates get the "new" icon. Saved ones get the conflict icon inside
			// DetailsActivity, because picking one there inserts its content.
			Drawable image = view.Resources.GetDrawable(template.IsInDatabase ? (view.Context is DetailsActivity ? Resource.Drawable.icon_small_conflict : Resource.Drawable.icon_small) : Resource.Drawable.icon_new_small, view.Context.Theme);
			view.FindViewById<TextView>(Resource.Id.select_calendar_item_list_text).Text = template.Name;
			view.FindViewById<ImageView>(Resource.Id.select_template_item_ImageView).SetImageDrawable(image);
			return view;
		}
	}
}
