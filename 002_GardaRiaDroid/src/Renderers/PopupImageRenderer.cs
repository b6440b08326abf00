/*
 * Makes an image act as a menu button. A tap toggles a modal list popup anchored to the image,
 * listing the text half of each MenuItems pair. Picking a row runs ItemSelectedCommand with the
 * other half of that pair and closes the popup. The popup is built once, when the first element
 * attaches, and is torn down on dispose. Its adapter reuses row views and applies the app's
 * default font.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using AndroidX.AppCompat.Widget;
using Android.Views;
using Xamarin.Forms.Platform.Android;
using ListPopupWindow = AndroidX.AppCompat.Widget.ListPopupWindow;
using GardaRia.Screens.Shared;
using Xamarin.Forms.Internals;
using Android.Widget;
using Android.Runtime;
using GardaRia.Droid.Helpers;

namespace GardaRia.Droid.Renderers
{
    [Preserve(AllMembers = true)]
    public class PopupImageRenderer : ImageRenderer, AdapterView.IOnItemClickListener, View.IOnClickListener
    {
        /// <summary>
        /// Null until the first element attaches, and null again after DestroyPopupWindow;
        /// ShowPopupMenu does nothing while it is null.
        /// </summary>
        private ListPopupWindow _listPopupWindow;

        public PopupImageRenderer(Context context) : base(context)
        {
        }

        private Android.App.Activity Activity => Xamarin.Essentials.Platform.CurrentActivity;
        private PopupImage PopupImage => Element as PopupImage;

        /// <summary>
        /// With recreate false, an existing popup is kept as is; with true, it is destroyed first
        /// so a new one is built from the current menu items.
        /// </summary>
        private void CreatePopupWindow(bool recreate)
        {
            if (recreate)
                DestroyPopupWindow();

            if (_listPopupWindow == null)
            {
                _listPopupWindow = new ListPopupWindow(Context)
                {
                    AnchorView = Control,
                    Width = (int) AndroidExtensions.DpToPx(180f, Context),
                    Modal = true
                };
            
                // The titles are copied into a new list, so later changes to MenuItems do not show
                // until the popup is recreated.
                var menuList = PopupImage.MenuItems.Select(mi => mi.Item2).ToList();
                var adapter = new ListPopupWindowAdapter(menuList, Activity.LayoutInflater);
                _listPopupWindow.SetAdapter(adapter);
                _listPopupWindow.SetOnItemClickListener(this);
            }
        }

        private void DestroyPopupWindow()
        {
            if (_listPopupWindow != null)
            {
                _listPopupWindow.Dismiss();
                _listPopupWindow.Dispose();
                _listPopupWindow = null;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if(disposing)
            {
                DestroyPopupWindow();
            }

            base.Dispose(disposing);
        }
        
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Image> e)
        {
            base.OnElementChanged(e);
            
            // Only the first attachment builds the popup and hooks the click; swapping one element
            // for another keeps the popup built for the first.
            if (e.OldElement == null && e.NewElement != null)
            {
                CreatePopupWindow(false);
                Control.SetOnClickListener(this);
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A change whose property name is the literal text "PropertyName" toggles the popup,
            // and that change is not passed to the base renderer.
            if (e.PropertyName == "PropertyName")
            {
                ShowPopupMenu();
            }
            else
            {
                base.OnElementPropertyChanged(sender, e);
            }
        }

        private void ShowPopupMenu()
        {
            if (_listPopupWindow == null)
            {
                return;
            }
            
            // The same call opens a closed popup and closes an open one, so a second tap on the
            // image hides the menu.
            if (_listPopupWindow.IsShowing)
            {
                _listPopupWindow.Dismiss();
            }
            else
            {
                _listPopupWindow.Show();
            }
        }
        
        public void OnClick(View v)
        {
            ShowPopupMenu();
        }

        public void OnItemClick(AdapterView parent, View view, int position, long id)
        {
            // The row position indexes MenuItems in the same order the adapter list was taken
            // from. If either the element or the command is null, nothing runs, but the popup
            // still closes.
            PopupImage?.ItemSelectedCommand?.Execute(PopupImage.MenuItems.ElementAt(position).Item1);
            _listPopupWindow?.Dismiss();
        }

        private class ListPopupWindowAdapter : BaseAdapter<string>
        {
            /// <summary>
            /// Derives from Java.Lang.Object so it can be stored in a view's Tag and found again
            /// when that row view is reused.
            /// </summary>
            public class ViewHolder : Java.Lang.Object
            {
                public TextView Title { get; set; }
            }

            private readonly IList<string> _dataSource;
            private readonly LayoutInflater _layoutInflater;
            private readonly Android.Graphics.Typeface _typeface;

            /// <summary>
            /// This is the handle constructor the Android runtime uses when it must rebuild the
            /// managed wrapper; it leaves all fields unset.
            /// </summary>
            public ListPopupWindowAdapter(IntPtr handle, JniHandleOwnership transfer) : base (handle, transfer)
            {
            }

            public ListPopupWindowAdapter(IList<string> dataSource, LayoutInflater layoutInflater) : base()
            {
                _dataSource = dataSource;
                _layoutInflater = layoutInflater;
                
                // Reads the "fontDefault" entry from the app resources as a platform-dependent
                // font name, and builds the typeface once for all rows.
                var textFont = (Xamarin.Forms.OnPlatform<string>) Xamarin.Forms.Application.Current.Resources["fontDefault"];
                _typeface = Xamarin.Forms.Font.OfSize(textFont, Xamarin.Forms.NamedSize.Default).ToTypeface();
            }

            public override string this[int position] => _dataSource[position];
            /// <summary>
            /// A null list counts as empty, so the popup shows no rows.
            /// </summary>
            public override int Count => _dataSource?.Count() ?? 0;
            /// <summary>
            /// Every row reports id 0; OnItemClick relies on the position only.
            /// </summary>
            public override long GetItemId(int position) => 0;
            
            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                ViewHolder viewHolder;

                // A new row is inflated only when no view is handed back for reuse. A reused view
                // already has its holder and typeface, so only the text changes.
                if (convertView == null)
                {
                    viewHolder = new ViewHolder();
                    convertView = _layoutInflater.Inflate(Resource.Layout.ContentPopupMenu, null);
                    viewHolder.Title = convertView.FindViewById<TextView>(Resource.Id.ItemTitleText);
                    viewHolder.Title.Typeface = _typeface;
                    convertView.Tag = viewHolder;
                }
                else
                {
                    viewHolder = (ViewHolder)convertView.Tag;
                }

                viewHolder.Title.Text = this[position];
                return convertView;
            }
        }
    }
}
