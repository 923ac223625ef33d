/*
 * Builds an About screen entirely in code. AboutActivity lays out a coordinator with a pinned
 * toolbar and an empty container, then places an AboutFragment in that container. AboutFragment
 * fills a preference list with an app header and rows that open web pages, the review flow,
 * sharing, more apps or a mail prompt. The mail row opens SendMailPromptDialog, which offers the
 * same help links as outlined buttons, plus an updates action and an email composer, and dismisses
 * itself before each action. No layout XML is used, so every view, padding and icon is set here.
 */
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.CoordinatorLayout.Widget;
using AndroidX.Fragment.App;
using AndroidX.Preference;
using Google.Android.Material.AppBar;
using Google.Android.Material.Dialog;
using Google.Android.Material.Snackbar;
using System;

namespace MeltaRo
{
    /// <summary>
    /// Listing screen size, orientation and keyboard changes stops Android from recreating the
    /// activity for those changes, so OnCreate and the fragment transaction are not run again on
    /// rotation.
    /// </summary>
    [Android.App.ActivityAttribute(ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.Keyboard)]
    public class AboutActivity : AppCompatActivity
    {
        /// <summary>
        /// Assembles the view tree by hand: a coordinator root, an app bar holding the toolbar, and
        /// a frame that serves as the fragment container; the fragment is committed into that frame
        /// at the end.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);


            CoordinatorLayout base_layout = new CoordinatorLayout(this)
            {
                LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent)
            };
            // The root takes the system window insets so that content is not drawn under the
            // status bar.
            base_layout.SetFitsSystemWindows(true);

            AppBarLayout appBar = new AppBarLayout(this)
            {
                LayoutParameters = new CoordinatorLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent)
            };
            // The caller may pass an elevation in dp as an int extra, and only then is the app bar
            // tinted; otherwise it keeps its theme background. An extra of 4, for example, goes
            // through Tools.DpToPx and then Tools.SurfaceColorWithElevation to get the colour. The
            // default of 0 is never used, because the extra is known to exist at this point.
            if (Intent.HasExtra("elevation"))
            {
                appBar.SetBackgroundColor(Tools.SurfaceColorWithElevation(this, Tools.DpToPx(Intent.GetIntExtra("elevation", 0))));
            }

            // ScrollFlags of 0 keeps the toolbar pinned instead of letting it scroll away with the
            // content.
            MaterialToolbar toolbar = new MaterialToolbar(this)
            {
                Title = Tools.GetString(Resource.String.about),
                LayoutParameters = new AppBarLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent) { ScrollFlags = 0 }
            };


            // Navigation clicks go through OnBackPressed, so they take the same path as the system
            // back button.
            toolbar.NavigationClick += (s, e) =>
            {
                OnBackPressed();
            };

            // ScrollingViewBehavior makes the coordinator place this container below the app bar
            // rather than behind it.
            CoordinatorLayout.LayoutParams frameLayoutParams = new CoordinatorLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent)
            {
                Behavior = new AppBarLayout.ScrollingViewBehavior()
            };

            // The fragment transaction below finds the container by this Id, so the Id must be set
            // before the Replace call and both must refer to this view.
            FrameLayout frameLayout = new FrameLayout(this)
            {
                LayoutParameters = frameLayoutParams,
                Id = 1234
            };

            appBar.AddView(toolbar);
            base_layout.AddView(appBar);
            base_layout.AddView(frameLayout);

            // Both children are added to the root before SetContentView, so the whole tree is
            // attached in one step.
            SetContentView(base_layout);

            AboutFragment aboutFragment = new AboutFragment();

            // Replace rather than Add means that a fragment already restored into the container is
            // swapped for the new one, not stacked under it. CommitAllowingStateLoss lets the
            // commit go ahead even after state has been saved, but then this transaction is not
            // kept in the saved state.
            SupportFragmentManager.BeginTransaction().Replace(frameLayout.Id, aboutFragment).CommitAllowingStateLoss();
        }
    }



    /// <summary>
    /// A preference list built in code; rows appear on screen in the order of the AddPreference
    /// calls below.
    /// </summary>
    public class AboutFragment : PreferenceFragmentCompat
    {
        public override void OnCreatePreferences(Bundle savedInstanceState, string rootKey)
        {
            // A new screen is created here instead of being inflated from XML, so rootKey is not
            // used.
            PreferenceScreen = PreferenceManager.CreatePreferenceScreen(Context);

            // The label is read once and captured by every click handler below, so each link uses
            // this value rather than reading AppInfo.Name again.
            string appName = AppInfo.Name;

            // Header row: the app icon, the label, and a summary made of the version string
            // resource, a space and VersionName. It has no click handler, so tapping it does
            // nothing.
            PreferenceScreen.AddPreference(new Preference(Context)
            {
                Title = appName,
                Icon = Context.ApplicationInfo.LoadIcon(Context.PackageManager),
                Summary = Tools.GetString(Resource.String.version) + " " + AppInfo.VersionString
            });


            // Each link row follows one pattern: create a preference with a title and a themed
            // icon, hook PreferenceClick to open a query-tagged address through Tools.LaunchUri,
            // then add the preference to the screen.
            Preference website = new Preference(Context)
            {
                Title = Tools.GetString(Resource.String.website),
                Icon = Context.Resources.GetDrawable(Resource.Drawable.home, Context.Theme)
            };
            // The handler runs on every tap, so the address string is built again on each click
            // from the captured appName.
            website.PreferenceClick += (s, e) =>
            {
                // Website, Twitter and the lorbevik link tag the name with "_Android"; the other
                // links pass the name alone.
                Tools.LaunchUri("https://developer.example?app=" + appName + "_Android");
            };
            PreferenceScreen.AddPreference(website);

            Preference twitter = new Preference(Context)
            {
                Title = Tools.GetString(Resource.String.twitter),
                Icon = Context.Resources.GetDrawable(Resource.Drawable.twitter, Context.Theme)
            };
            twitter.PreferenceClick += (s, e) =>
            {
                Tools.LaunchUri("https://developer.example/twitter?app=" + appName + "_Android");
            };
            PreferenceScreen.AddPreference(twitter);

            Preference community = new Preference(Context)
            {
                Title = Tools.GetString(Resource.String.community),
                Icon = Context.Resources.GetDrawable(Resource.Drawable.community, Context.Theme)
            };
            // The community, FAQ, feedback and bug-report rows build the same paths and queries as
            // the matching buttons in SendMailPromptDialog.
            community.PreferenceClick += (s, e) =>
            {
                Tools.LaunchUri("https://developer.example/community?app=" + appName);
            };
            PreferenceScreen.AddPreference(community);

            Preference faq = new Preference(Context)
            {
                Title = Tools.GetString(Resource.String.faq),
                Icon = Context.Resources.GetDrawable(Resource.Drawable.information_outline, Context.Theme)
            };
            faq.PreferenceClick += (s, e) =>
            {
                Tools.LaunchUri("https://developer.example/faq?app=" + appName);
            };
            PreferenceScreen.AddPreference(faq);

            Preference feedback = new Preference(Context)
            {
                Title = Tools.GetString(Resource.String.feedback),
                Icon = Context.Resources.GetDrawable(Resource.Drawable.message_text_outline, Context.Theme)
            };
            feedback.PreferenceClick += (s, e) =>
            {
                Tools.LaunchUri("https://developer.example/feedback?app=" + appName);
            };
            PreferenceScreen.AddPreference(feedback);

            Preference reportBug = new Preference(Context)
            {
                Title = Tools.GetString(Resource.String.report_bug),
                Icon = Context.Resources.GetDrawable(Resource.Drawable.bug_outline, Context.Theme)
            };
            reportBug.PreferenceClick += (s, e) =>
            {
                Tools.LaunchUri("https://developer.example/reportbug?app=" + appName);
            };
            PreferenceScreen.AddPreference(reportBug);


 

            Preference writeAMail = new Preference(Context)
            {
                Title = Tools.GetString(Resource.String.write_an_email),
                Icon = Context.Resources.GetDrawable(Resource.Drawable.email_outline, Context.Theme)
            };

            // This row does not open a mail app directly. It shows SendMailPromptDialog through
            // Tools.ShowAllowStateLoss in the child fragment manager, under the tag
            // "sendMailPrompt", so the dialog belongs to this fragment.
            writeAMail.PreferenceClick += (s, e) =>
            {
                Tools.ShowAllowStateLoss(new SendMailPromptDialog(), ChildFragmentManager, "sendMailPrompt");
            };
            PreferenceScreen.AddPreference(writeAMail);

            Preference LorbevikSoftware = new Preference(Context)
            {
                Title = Tools.GetString(Resource.String.lorbevik_website),
                Icon = Context.Resources.GetDrawable(Resource.Drawable.web, Context.Theme)
            };
            LorbevikSoftware.PreferenceClick += (s, e) =>
            {
                Tools.LaunchUri("https://developer.example/lorbevik?app=" + appName + "_Android");
            };
            PreferenceScreen.AddPreference(LorbevikSoftware);

            Preference rateReview = new Preference(Context)
            {
                Title = Tools.GetString(Resource.String.app_review),
                Icon = Context.Resources.GetDrawable(Resource.Drawable.star, Context.Theme)
            };
            // The review, share and more-apps rows hand the work entirely to Tools and pass no app
            // name.
            rateReview.PreferenceClick += (s, e) =>
            {
                Tools.OpenReviewView();
            };
            PreferenceScreen.AddPreference(rateReview);

            Preference share = new Preference(Context)
            {
                Title = Tools.GetString(Resource.String.share),
                Icon = Context.Resources.GetDrawable(Resource.Drawable.share_variant, Context.Theme)
            };
            share.PreferenceClick += (s, e) =>
            {
                Tools.ShareApp();
            };
            PreferenceScreen.AddPreference(share);


            Preference moreApps = new Preference(Context)
            {
                Title = Tools.GetString(Resource.String.more_apps),
                Icon = Context.Resources.GetDrawable(Resource.Drawable.cellphone_cog, Context.Theme)
            };
            moreApps.PreferenceClick += (s, e) =>
            {
                Tools.ShowMoreApps();
            };
            PreferenceScreen.AddPreference(moreApps);


            Preference translate = new Preference(Context)
            {
                Title = Tools.GetString(Resource.String.translate),
                Icon = Context.Resources.GetDrawable(Resource.Drawable.translate, Context.Theme)
            };
            translate.PreferenceClick += (s, e) =>
            {
                Tools.LaunchUri("https://developer.example/translate?app=" + appName);
            };
            PreferenceScreen.AddPreference(translate);


            Preference privacyPolicy = new Preference(Context)
            {
                Title = Tools.GetString(Resource.String.privacy_policy),
                Icon = Context.Resources.GetDrawable(Resource.Drawable.account_lock, Context.Theme)
            };
            // The legal and license rows at the end pass the name without the suffix, like the
            // help links.
            privacyPolicy.PreferenceClick += (s, e) =>
            {
                Tools.LaunchUri("https://developer.example/privacypolicy?app=" + appName);
            };
            PreferenceScreen.AddPreference(privacyPolicy);

            Preference termsOfUse = new Preference(Context)
            {
                Title = Tools.GetString(Resource.String.terms_of_use),
                Icon = Context.Resources.GetDrawable(Resource.Drawable.file_document, Context.Theme)
            };
            termsOfUse.PreferenceClick += (s, e) =>
            {
                Tools.LaunchUri("https://developer.example/termsofuse?app=" + appName);
            };
            PreferenceScreen.AddPreference(termsOfUse);

            Preference openSourceLicenses = new Preference(Context)
            {
                Title = Tools.GetString(Resource.String.open_source_licenses_text),
                Icon = Context.Resources.GetDrawable(Resource.Drawable.book, Context.Theme)
            };
            openSourceLicenses.PreferenceClick += (s, e) =>
            {
                Tools.LaunchUri("https://developer.example/opensourcelicenses?app=" + appName);
            };
            PreferenceScreen.AddPreference(openSourceLicenses);
        }
    }





    /// <summary>
    /// Dialog that points users to help resources before they write an email. Each choice first
    /// dismisses the dialog and then starts its action.
    /// </summary>
    public class SendMailPromptDialog : DialogFragment
    {
        public override Android.App.Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            // A ScrollView wraps the column so that all the buttons stay reachable on short
            // screens. It gets 8 dp of top padding, and the inner column gets 24 dp on each side.
            ScrollView outerLayout = new ScrollView(Context)
            {
                LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent)
            };
            outerLayout.SetPadding(0, Tools.DpToPxRounded(8), 0, 0);

            LinearLayout layout = new LinearLayout(Context)
            {
                LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent),
                Orientation = Orientation.Vertical,
            };

            int padding = Tools.DpToPxRounded(24);

            layout.SetPadding(padding, 0, padding, 0);
            outerLayout.AddView(layout);

            LinearLayout.LayoutParams explanationLayoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            // The 8 dp bottom margin separates the explanation text from the first button.
            explanationLayoutParams.SetMargins(0, 0, 0, Tools.DpToPxRounded(8));

            // The four-argument TextView constructor passes the body text style as defStyleRes,
            // with no attribute set and no default style attribute.
            layout.AddView(new TextView(Context, null, 0, Resource.Style.TextAppearance_Material3_BodyMedium) { LayoutParameters = explanationLayoutParams, Text = Tools.GetString(Resource.String.explanation_bug_1) });

            // The outlined-button theme attribute is passed as defStyleAttr to all six buttons, so
            // they share one look taken from the theme.
            int style = Resource.Attribute.materialButtonOutlinedStyle;
            var communityButton = new Google.Android.Material.Button.MaterialButton(Context, null, style) { LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent), Icon = Resources.GetDrawable(Resource.Drawable.community, Context.Theme), Text = Tools.GetString(Resource.String.community) };
            communityButton.Click += delegate
            {
                // Dismissal comes first. Because it allows state loss, it is not rejected if the
                // host has already saved its state, and the launch then runs either way.
                DismissAllowingStateLoss();
                // AppInfo.Name is read at click time here, whereas the fragment captured it once.
                Tools.LaunchUri("https://developer.example/community?app=" + AppInfo.Name);
            };
            layout.AddView(communityButton);

            var faqButton = new Google.Android.Material.Button.MaterialButton(Context, null, style) { LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent), Icon = Resources.GetDrawable(Resource.Drawable.information_outline, Context.Theme), Text = Tools.GetString(Resource.String.faq) };
            faqButton.Click += delegate
            {
                DismissAllowingStateLoss();
                Tools.LaunchUri("https://developer.example/faq?app=" + AppInfo.Name);
            };
            layout.AddView(faqButton);

            var feedbackButton = new Google.Android.Material.Button.MaterialButton(Context, null, style) { LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent), Icon = Resources.GetDrawable(Resource.Drawable.message_text_outline, Context.Theme), Text = Tools.GetString(Resource.String.feedback) };
            feedbackButton.Click += delegate
            {
                DismissAllowingStateLoss();
                Tools.LaunchUri("https://developer.example/feedback?app=" + AppInfo.Name);
            };
            layout.AddView(feedbackButton);

            var reportBugButton = new Google.Android.Material.Button.MaterialButton(Context, null, style) { LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent), Icon = Resources.GetDrawable(Resource.Drawable.bug_outline, Context.Theme), Text = Tools.GetString(Resource.String.report_bug) };
            reportBugButton.Click += delegate
            {
                DismissAllowingStateLoss();
                Tools.LaunchUri("https://developer.example/reportbug?app=" + AppInfo.Name);
            };
            layout.AddView(reportBugButton);

            var updateButton = new Google.Android.Material.Button.MaterialButton(Context, null, style) { LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent), Icon = Resources.GetDrawable(Resource.Drawable.update, Context.Theme), Text = Tools.GetString(Resource.String.update) };
            updateButton.Click += delegate
            {
                DismissAllowingStateLoss();
                Tools.GoToAppUpdates(false);
            };
            layout.AddView(updateButton);


            var writeEmailButton = new Google.Android.Material.Button.MaterialButton(Context, null, style) { LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent), Icon = Resources.GetDrawable(Resource.Drawable.email_outline, Context.Theme), Text = Tools.GetString(Resource.String.write_an_email) };
            writeEmailButton.Click += delegate
            {
                DismissAllowingStateLoss();
                // The subject carries the app name and version: name "Notes" and version "1.4"
                // give "Feedback Notes (Android - v1.4)". The body is null.
                Tools.SendMail("Feedback " + AppInfo.Name + " (Android - v" + AppInfo.VersionString + ")", null);
            };
            layout.AddView(writeEmailButton);

            // The title reuses the write-an-email string, the cancel label goes to
            // Tools.SetPositiveButton, and the scrollable column becomes the custom view. The
            // builder is made from Activity, so this must run while the fragment is attached.
            return Tools.SetPositiveButton(new MaterialAlertDialogBuilder(Activity).SetTitle(Resource.String.write_an_email), Resource.String.cancel).SetView(outerLayout).Create();
        }
    }




}
