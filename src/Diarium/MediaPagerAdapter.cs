using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using AndroidX.ViewPager2.Adapter;
using System;
using System.Collections.Generic;

namespace Diarium
{
    /// <summary>
    /// Builds one page per media item and keeps the newest fragment of each position, so
    /// OnNavigatedTo and OnNavigatedFrom can reach the live fragment for that page.
    /// </summary>
    public class MediaPagerAdapter : FragmentStateAdapter
    {
        private List<DiaryMedia> allMedia;
        private Dictionary<int, MediaFragment> fragments = new Dictionary<int, MediaFragment>();

        public MediaPagerAdapter(AppCompatActivity activity, List<DiaryMedia> media) : base(activity)
        {
            allMedia = media;
        }

        public override int ItemCount => allMedia.Count;

        public override Fragment CreateFragment(int position)
        {
            // Each call gets a new fragment, since the pager asks again for a page whose fragment
            // it removed; the newest one of each page is kept. The page's item index goes in as
            // the "index" argument, so the fragment can find its media after it is recreated.
            var type = allMedia[position].Type;
            // Audio and file items get a file page. Other video items get a video page, except
            // Instagram items, which always use an image page.
            MediaFragment fragment = type switch
            {
                MediaType.Audio or MediaType.File => new FileAudioMediaFragment(),
                _ => allMedia[position].IsVideo && type != MediaType.Instagram ? new VideoMediaFragment() : new ImageMediaFragment(),
            };
            var arguments = new Android.OS.Bundle(1);
            arguments.PutInt("index", position);
            fragment.Arguments = arguments;
            fragments[position] = fragment;
            return fragment;
        }

        public void OnNavigatedFrom(int position)
        {
            if (fragments.TryGetValue(position, out MediaFragment fragment))
            {
                fragment.OnNavigatedFrom();
            }
        }
        public void OnNavigatedTo(int position)
        {
            if (fragments.TryGetValue(position, out MediaFragment fragment))
            {
                fragment.OnNavigatedTo();
            }
        }
    }
}
