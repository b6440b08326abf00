/*
 * Slides the account selection header with the collection view's scrolling, so it hides while
 * scrolling down and returns while scrolling up, each scroll delta shifting its translation.
 */
using System;
using GardaRia.Screens.Manual.Cells;
using Xamarin.Forms;

namespace GardaRia.Screens.Manual {
    public partial class ManualPostsStickyCollectionView : ContentView {
        public ManualPostsStickyCollectionView() {
            InitializeComponent();
            InitStickyHeader();
        }

        private void InitStickyHeader() {
            var collectionView = (CollectionView) Content.FindByName("collectionView");
            var accountSelectionView = (ManualNetworkAccountSelectionView) Content.FindByName("accountSelectionView");
            // The header can move up at most its requested height.
            var maxOffset = accountSelectionView.HeightRequest;
            collectionView.Scrolled += (sender, args) => {
                // Offsets within 1e-05 of zero keep this value and reset the header.
                var y = 0.0;
                if (args.VerticalOffset > 1e-05) {
                    if (args.VerticalDelta < 0) {
                        y = accountSelectionView.TranslationY - args.VerticalDelta;
                        // Scrolling up moves the header down, never past zero.
                        y = Math.Min(y, 0);
                    } else {
                        y = accountSelectionView.TranslationY - args.VerticalDelta;
                        // With height 60, translation -20 and delta 50, -70 becomes -60.
                        y = Math.Max(y, -1 * maxOffset);
                    }
                } else if (args.VerticalOffset < -1e-05) {
                    y = accountSelectionView.TranslationY - args.VerticalDelta;
                }
                accountSelectionView.TranslationY = y;
            };
        }
    }
}
