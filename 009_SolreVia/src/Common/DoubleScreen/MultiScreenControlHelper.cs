/*
 * Keeps static registrations for the multi-screen view. One is a toolbar element whose visibility
 * changes are forwarded to the registered IDoubleScreenPlay, and whose pixel rectangle
 * GetPptControlArea exposes while it is visible. The other is a set of drag elements that Fill
 * mode hides and later modes restore. Each registration replaces the previous one, and the toolbar
 * registration is cleared when its window closes.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using SolreVia.Converter;

namespace SolreVia.Common.DoubleScreen
{
    public static class MultiScreenControlHelper
    {
        /// <summary>
        ///     当前ppt的工具栏
        /// </summary>
        static FrameworkElement _pptControl = null;

        /// <summary>
        /// Receiver of toolbar visibility changes; while null, changes are not forwarded.
        /// </summary>
        static IDoubleScreenPlay _multiScreen;

        /// <summary>
        /// Maps each drag element to whether Fill mode hid it, so leaving Fill re-shows only those.
        /// </summary>
        static Dictionary<FrameworkElement, bool> _dictDragElements;

        public static void RegisterPptControl(FrameworkElement pptControl)
        {
            _pptControl = pptControl;
            _pptControl.IsVisibleChanged += PptControlOnIsVisibleChanged;
            // Unsubscribes and drops the reference when the hosting window closes, so
            // GetPptControlArea stops reporting a closed window's toolbar.
            Window.GetWindow(_pptControl).Closed += (sender, args) =>
            {
                _pptControl.IsVisibleChanged -= PptControlOnIsVisibleChanged;
                _pptControl = null;
            };
        }

        public static void RegisterMultiScreenControl(IDoubleScreenPlay multiScreen)
        {
            _multiScreen = multiScreen;
        }

        public static void UnRegisterMultiScreenControl(IDoubleScreenPlay multiScreen)
        {
            _multiScreen = null;
        }

        private static void PptControlOnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            _multiScreen?.ChangePptControlVisible();
        }

        public static Rectangle? GetPptControlArea()
        {
            if (_pptControl == null || !_pptControl.IsVisible)
            {
                return null;
            }
            return _pptControl.GetControlAreaToScreen();
        }

        public static void RegisterDragThumb(FrameworkElement[] dragElements)
        {
            // Replaces any earlier set; every element starts as not hidden by Fill.
            _dictDragElements=new Dictionary<FrameworkElement, bool>();
            foreach (var dragElement in dragElements)
            {
                _dictDragElements[dragElement] = false;
            }
        }

        public static void ChangeMultiScreenMode(Model.ExScreenShowMode? mode)
        {
            if (_dictDragElements == null)
            {
                return;
            }
            try
            {
                // Iterates a snapshot because the loop writes into the dictionary, which would
                // invalidate a live enumerator.
                var array = _dictDragElements.ToArray();
                foreach (var pair in array)
                {
                    // Example: A visible, B collapsed; Fill hides A and records A=true, B=false. A
                    // later non-Fill or null mode shows A again and leaves B alone; the true flags
                    // are kept after restoring.
                    if (mode.HasValue && mode == Model.ExScreenShowMode.Fill)
                    {
                        if (pair.Key.Visibility == Visibility.Visible)
                        {
                            _dictDragElements[pair.Key] = true;
                            pair.Key.Visibility = Visibility.Hidden;
                        }
                        else
                        {
                            _dictDragElements[pair.Key] = false;
                        }
                    }
                    else if (pair.Value)
                    {
                        pair.Key.Visibility = Visibility.Visible;
                    }
                    
                }
            }
            catch (System.Exception e)
            {
                LogHelper.Error(e);
            }
        }
    }
}
