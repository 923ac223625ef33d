/*
 * Lets the user change the app-wide font by replacing, through reflection, the static system font
 * map held by Typeface. OverrideFont looks up the chosen family in Fonts and loads its regular and
 * bold resources through GetTypeface. SetTypeface writes each result into one shared map under the
 * "sans-serif" and "sans-serif-medium" keys and then installs that map, while clearing the choice
 * puts back the map captured on first use. The preference, dialog fragment and adapter let the
 * user pick a family, show each entry in its own face, and call OverrideFont with blocking loads
 * once a choice is made. MyFontCallback routes the asynchronous font loader into the same
 * callback.
 */
using MeltaRo;
using Android.Graphics;
using Android.Content;
using Android.Widget;
using Android.OS;
using Android.Util;
using Android.Views;
using System;
using System.Collections.Generic;
using AndroidX.AppCompat.App;
using Java.Lang.Reflect;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;
using AndroidX.Preference;
using Java.Util;
using AndroidX.Core.Content.Resources;
using static Android.Views.ViewGroup;
using Switch = AndroidX.AppCompat.Widget.SwitchCompat;
using System.Linq;

namespace Diarium
{
	public static class FontDownloadHelper
	{
		/**
		 * Used for storing reference of system default typeface
		 */
		public static Java.Lang.Object DefaultFontMap;
		/// <summary>
		/// Reflected handle to Typeface's sSystemFontMap. It stays null when the lookup fails, and
		/// every later use is null-conditional, so in that case the override has no effect.
		/// </summary>
		static Java.Lang.Reflect.Field systemFontMapField;

		// All downloadable fonts and their corresponding regular and bold resource ids
		public static Dictionary<string, Tuple<int, int>> Fonts = new Dictionary<string, Tuple<int, int>>
		{
			{ Tools.GetString(Resource.String.systemFont), Tuple.Create(0, 0) },
			{ "Amarante", Tuple.Create(Resource.Font.amarante, Resource.Font.amarante) },
			{ "Coming Soon", Tuple.Create(Resource.Font.comingsoon, Resource.Font.comingsoon) },
			{ "Courgette", Tuple.Create(Resource.Font.courgette, Resource.Font.courgette) },
			{ "Comic Neue", Tuple.Create(Resource.Font.comicneue, Resource.Font.comicneue_bold) },
			{ "Dancing Script", Tuple.Create(Resource.Font.dancingscript, Resource.Font.dancingscript) },
			{ "Delius", Tuple.Create(Resource.Font.delius, Resource.Font.delius) },
			{ "Dosis", Tuple.Create(Resource.Font.dosis, Resource.Font.dosis_semibold) },
			{ "Handlee", Tuple.Create(Resource.Font.handlee, Resource.Font.handlee) },
			{ "Lato", Tuple.Create(Resource.Font.lato_regular, Resource.Font.lato_regular) },
			{ "Lobster", Tuple.Create(Resource.Font.lobster, Resource.Font.lobster) },
			{ "Lora", Tuple.Create(Resource.Font.lora, Resource.Font.lora) },
			{ "Merriweather", Tuple.Create(Resource.Font.merriweather, Resource.Font.merriweather) },
			{ "Montserrat", Tuple.Create(Resource.Font.montserrat, Resource.Font.montserrat_medium) },
			{ "Open Sans", Tuple.Create(Resource.Font.opensans, Resource.Font.opensans_semibold) },
			{ "Oswald", Tuple.Create(Resource.Font.oswald, Resource.Font.oswald_medium) },
			{ "Patrick Hand", Tuple.Create(Resource.Font.patrickhand, Resource.Font.patrickhand) },
			{ "Patrick Hand SC", Tuple.Create(Resource.Font.patrickhandsc, Resource.Font.patrickhandsc) },
			{ "Raleway", Tuple.Create(Resource.Font.raleway, Resource.Font.raleway_medium) },
			{ "Roboto", Tuple.Create(Resource.Font.roboto, Resource.Font.roboto_medium) },
			{ "Roboto Slab", Tuple.Create(Resource.Font.robotoslab, Resource.Font.robotoslab) },
			{ "Slabo 13px", Tuple.Create(Resource.Font.slabo13px, Resource.Font.slabo13px) },
			{ "Tillana", Tuple.Create(Resource.Font.tillana, Resource.Font.tillana_semibold) },
			{ "Ubuntu", Tuple.Create(Resource.Font.ubuntu, Resource.Font.ubuntu_medium) },
			{ "Walter Turncoat", Tuple.Create(Resource.Font.walterturncoat, Resource.Font.walterturncoat) }
		};

		// The currently active font files
		public static Typeface CurrentTypeface = Typeface.Default;
		public static Typeface CurrentBoldTypeface = Typeface.DefaultBold;
		/// <summary>
		/// Replacement for the system font map. It holds only the keys written by SetTypeface and
		/// keeps them across calls, so a later font choice overwrites the same keys.
		/// </summary>
		static HashMap TypefaceMaps = new HashMap();
		
		public static void OverrideFont(bool appStart, bool block = false)
		{
			try
			{
				// At app start with no chosen family the system map is left untouched and the
				// reflection lookup is skipped.
				if (appStart && Settings.FontFamily == null) return;

				if (systemFontMapField == null)
				{
					try
					{
						systemFontMapField = Java.Lang.Class.FromType(typeof(Typeface))
											  .GetDeclaredField("sSystemFontMap");

						systemFontMapField.Accessible = true;
						// Captured once, before any SetTypeface call has replaced the map, so it
						// can be restored when the choice is cleared.
						DefaultFontMap = systemFontMapField.Get(null);
					}
					catch (Java.Lang.ReflectiveOperationException) { }
				}

				// A null or unknown stored name is reset to null and the captured default map is
				// reinstalled.
				if (Settings.FontFamily == null || !Fonts.TryGetValue(Settings.FontFamily, out Tuple<int, int> font))
				{
					Settings.FontFamily = null;
					systemFontMapField?.Set(null, DefaultFontMap);
				}
				else
				{
					 // At app start loads are always blocking, so the first rendered screen
					 // already uses the chosen font.
					 block |= appStart;

					// The installed map holds only keys written here, so "serif-monospace" is
					// added explicitly to keep that family resolvable.
					SetTypeface("serif-monospace", Typeface.Create("serif-monospace", TypefaceStyle.Normal));

					// When regular and bold share one resource, the same face fills both keys and
					// only one load is made.
					GetTypeface(font.Item1, t => { SetTypeface("sans-serif", CurrentTypeface = t);
													 if (font.Item1 == font.Item2) SetTypeface("sans-serif-medium", CurrentBoldTypeface = t); }, block);
						
					if (font.Item1 != font.Item2)
						GetTypeface(font.Item2, t => SetTypeface("sans-serif-medium", CurrentBoldTypeface = t), block);
				} 
			}
			catch (Java.Lang.RuntimeException ex)
			{
				// Likely runs on Android 6 or older, just ignore custom font if it doesn't work
				if (!appStart) Tools.LogException(ex);
			}
		}

		/// <summary>
		/// Hands the font for a resource id to callback, either synchronously or through
		/// MyFontCallback; a failed asynchronous load passes null.
		/// </summary>
		public static void GetTypeface(int resource, Action<Typeface> callback, bool blocking = false)
		{
			if (blocking)
			{
				// Blocking call that must only be used during initial app start to render correct typeface from the beginning

				callback(ResourcesCompat.GetFont(global::Android.App.Application.Context, resource));
			}
			else
			{
				// Run in background to not delay UI rendering after app has been initialized

				ResourcesCompat.GetFont(global::Android.App.Application.Context, resource, new MyFontCallback(callback), null);
			}
		}

		// Calling this triggers a reload of resources that use the typeface
		static void SetTypeface(string id, Typeface typeface)
		{
			// A null result from a failed load leaves the previous entry in place.
			if (typeface == null) return;

			TypefaceMaps.Put(id, typeface);
			// The map is reinstalled after each entry, so every loaded face takes effect as soon
			// as it arrives.
			systemFontMapField?.Set(null, TypefaceMaps);
		}
	}

	public class MyFontCallback : ResourcesCompat.FontCallback
	{
		private Action<Typeface> callback;

		public MyFontCallback(Action<Typeface> callback)
		{
			this.callback = callback;
		}

		public override void OnFontRetrievalFailed(int reason)
		{
			callback(null);
		}

		public override void OnFontRetrieved(Typeface typeface)
		{
			 callback(typeface);
		}
	}

	[global::Android.Runtime.Register("meltaro.FontPreference")]
	public class FontPreference : DialogPreference
	{
		public FontPreference(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public override Java.Lang.ICharSequence SummaryFormatted
		{
			// Computed on each read from the current setting, so the summary follows changes and
			// shows the system font name when none is set.
			get => new Java.Lang.String(Settings.FontFamily ?? Tools.GetString(Resource.String.systemFont));
			set => base.SummaryFormatted = value;
		}
	}

	public class FontPreferenceFragment : PreferenceDialogFragmentCompat
	{
		/// <summary>
		/// A position in this list is the dialog item index; position 0 is treated as the system
		/// font entry.
		/// </summary>
		List<string> fonts = FontDownloadHelper.Fonts.Keys.ToList();

		protected override void OnPrepareDialogBuilder(AlertDialog.Builder builder)
		{
			base.OnPrepareDialogBuilder(builder);

			var adapter = new FontAdapter<string>(Context, Resource.Layout.fontspinner_item, fonts.ToArray());

			// A stored name missing from the list gives IndexOf -1, which leaves no item checked.
			builder.SetSingleChoiceItems(adapter, Settings.FontFamily == null ? 0 : fonts.IndexOf(Settings.FontFamily), this);
			// Removes the positive button, so tapping an item applies the choice directly in
			// OnClick.
			builder.SetPositiveButton((string)null, (IDialogInterfaceOnClickListener)null);
		}

		public override void OnClick(IDialogInterface dialog, int which)
		{
			dialog.Dismiss();

			// Negative values come from the dialog's buttons, which only dismiss.
			if (which >= 0)
			{
				Settings.FontFamily = (which == 0 ? null : fonts[which]);

				// The load blocks, so the new font is in the map before the change listener runs.
				FontDownloadHelper.OverrideFont(false, true);

				Preference.CallChangeListener(Settings.FontFamily);
			}
		}

		public static FontPreferenceFragment NewInstance(string key)
		{
			var bundle = new Bundle(1);
			bundle.PutString("key", key);

			return new FontPreferenceFragment { Arguments = bundle };
		}

		/// <summary>
		/// Left empty because the choice is already applied in OnClick.
		/// </summary>
		public override void OnDialogClosed(bool positiveResult) { }
	}

	public class FontAdapter<T> : NoFilterArrayAdapter<string>
	{
		public FontAdapter(Context context, int layout_res, string[] fonts) : base(context, layout_res, fonts) { }

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			// Passing null instead of convertView gives each row a fresh view, so an asynchronous
			// font load can only set the typeface of the row it was started for.
			TextView view = base.GetView(position, null, parent) as TextView;

			// The system entry has no font resource, so it uses the default face.
			if (position == 0)
				view.Typeface = Typeface.Default;
			else
				FontDownloadHelper.GetTypeface(FontDownloadHelper.Fonts[view.Text].Item1, t => view.Typeface = t);

			return view;
		}
	}
}
