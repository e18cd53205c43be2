// Stand-in for Google Material's Google.Android.Material.BottomSheet: one behaviour per sheet view, keeping its state and telling its callback when the state changes.
using System.Runtime.CompilerServices;
using Android.Views;

namespace Google.Android.Material.BottomSheet
{
    public class BottomSheetBehavior : Java.Lang.Object
    {
        public const int StateDragging = 1;
        public const int StateSettling = 2;
        public const int StateExpanded = 3;
        public const int StateCollapsed = 4;
        public const int StateHidden = 5;

        private static readonly ConditionalWeakTable<View, BottomSheetBehavior> behaviors = new ConditionalWeakTable<View, BottomSheetBehavior>();

        private readonly View _sheet;
        private BottomSheetCallback _callback;
        private int _state = StateCollapsed;

        private BottomSheetBehavior(View sheet) => _sheet = sheet;

        public static BottomSheetBehavior From(View view) => behaviors.GetValue(view, v => new BottomSheetBehavior(v));

        /// <summary>The sheet settles in the new state at once: the callback hears the slide offset (1 expanded, 0 collapsed, -1 hidden), then the state.</summary>
        public virtual int State
        {
            get => _state;
            set
            {
                if (value == _state)
                    return;
                _state = value;
                var offset = value == StateExpanded ? 1f : value == StateHidden ? -1f : 0f;
                _callback?.OnSlide(_sheet, offset);
                _callback?.OnStateChanged(_sheet, value);
            }
        }

        public virtual void SetBottomSheetCallback(BottomSheetCallback callback) => _callback = callback;

        public abstract class BottomSheetCallback : Java.Lang.Object
        {
            public abstract void OnSlide(View bottomSheet, float slideOffset);
            public abstract void OnStateChanged(View bottomSheet, int newState);
        }
    }
}
