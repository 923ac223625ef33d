/*
 * Supplies the pages of the settings tabs. TabTitles holds the string resource of each tab title,
 * its length sets the page count, and CreateFragment builds the fragment for a position in the
 * same order.
 */
using AndroidX.ViewPager2.Adapter;
using Fragment = AndroidX.Fragment.App.Fragment;

namespace Diarium
{
    public class SettingsPagerAdapter : FragmentStateAdapter
    {
        public static int[] TabTitles = new int[] 
        {
            Resource.String.settings_general,
            Resource.String.settings_database,
            Resource.String.settings_notifications,
            Resource.String.settings_feeds,
            Resource.String.settings_personalization
        };

        public SettingsPagerAdapter(AndroidX.Fragment.App.FragmentActivity activity) : base(activity)
        {
        }

        public override int ItemCount => TabTitles.Length;

        /// <summary>
        /// A new tab needs both an entry in TabTitles and a case here at the same index; an index
        /// past the list throws.
        /// </summary>
        public override Fragment CreateFragment(int position)
        {
            return position switch
            {
                0 => new GeneralSettingsFragment(),
                1 => new DatabaseSettingsFragment(),
                2 => new NotificationSettingsFragment(),
                3 => new FeedSettingsFragment(),
                4 => new PersonalizationFragment(),
                _ => throw new System.Exception("invalid index " + position),
            };
        }
    }
}
