// The part of the generated Resource class that Resource.designer.cs lacks (aapt writes it in full on a real build):
// the Styleable fields its static constructor assigns, and the layout and ids the map renderer (CustomRenderers/CustomMapRender.cs) uses.
namespace Guardian.Droid
{
    public partial class Resource
    {
        public partial class Styleable
        {
            public static int[]
                ActionBar, ActionBarLayout, ActionMenuItemView, ActionMenuView, ActionMode, ActivityChooserView, AlertDialog,
                AppBarLayout, AppBarLayoutStates, AppBarLayout_Layout, AppCompatImageView, AppCompatSeekBar,
                AppCompatTextHelper, AppCompatTextView, AppCompatTheme, BottomNavigationView, BottomSheetBehavior_Layout,
                ButtonBarLayout, CardView, CollapsingToolbarLayout, CollapsingToolbarLayout_Layout, ColorStateListItem,
                CompoundButton, com_facebook_like_view, com_facebook_login_view, com_facebook_profile_picture_view,
                CoordinatorLayout, CoordinatorLayout_Layout, DesignTheme, DrawableStates, DrawerArrowToggle,
                FloatingActionButton, FloatingActionButton_Behavior_Layout, FontFamily, FontFamilyFont, ForegroundLinearLayout,
                LinearLayoutCompat, LinearLayoutCompat_Layout, ListPopupWindow, LoadingImageView, MapAttrs, MediaRouteButton,
                MenuGroup, MenuItem, MenuView, NavigationView, PopupWindow, PopupWindowBackgroundState, ProgressWheel,
                RecycleListView, RecyclerView, ScrimInsetsFrameLayout, ScrollingViewBehavior_Layout, SearchView, SfCheckBox,
                SfCircularGauge, SfDigitalGauge, SfLinearGauge, SfPopupLayout, SfRating, SfSegmentedControl, SignInButton,
                SnackbarLayout, Spinner, SwitchCompat, TabItem, TabLayout, TextAppearance, TextInputLayout, Toolbar, View,
                ViewBackgroundHelper, ViewStubCompat;
        }

        public class Layout
        {
            public const int MapInfoWindow = 0x7f0b0001; // Resources/layout/MapInfoWindow.xml
        }

        public class Id
        {
            public const int InfoWindowFirst = 0x7f080001;
            public const int InfoWindowSecond = 0x7f080002;
        }
    }
}
