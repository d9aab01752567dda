/*
 * Keeps one TouchForm touch window on the WPF dispatcher thread and calls its Register or UnRegister
 * as MoveHook raises MoveEvent. The window is rebuilt whenever Windows reports a display settings
 * change, so it follows the current monitor layout.
 */
using Microsoft.Win32;

namespace DoubleScreenHookCore.Hooks
{
    public class TouchHook {
        private readonly MoveHook _moveHook;
        private TouchForm _touchForm;
        public TouchHook(MoveHook moveHook) {
            _moveHook = moveHook;
            _moveHook.MoveEvent += MoveHookOnMoveEvent;
            CreateForm();
            SystemEvents.DisplaySettingsChanged += SystemEventsOnDisplaySettingsChanged;
        }

        private async void SystemEventsOnDisplaySettingsChanged(object sender, System.EventArgs e) {
            CloseForm();
            CreateForm();
        }

        object _lockObj = new object();
        private bool _pendingRegister;
        /// <summary>
        /// A register request goes to the current form and an unregister is skipped if no form
        /// exists.
        /// </summary>
        private void MoveHookOnMoveEvent(bool isRegister) {
            TouchForm form;
            lock (_lockObj) {
                form = _touchForm;
                if (form == null) {
                    _pendingRegister = isRegister;
                    return;
                }
            }

            if (isRegister) {
                form.Register();
                return;
            }
            form.UnRegister();
        }

        

        private void CloseForm() {
            if (_touchForm == null) {
                return;
            }
            // The close and the clearing of the field both run on the UI thread.
            lock (_lockObj) {
                System.Windows.Application.Current.Dispatcher.Invoke(() => {
                    _touchForm.Close();
                    _touchForm = null;
                });            
            }
        }

        private void CreateForm() {
            System.Windows.Application.Current.Dispatcher.Invoke(() => {
                _touchForm = new TouchForm(_moveHook);
                _touchForm.Show();
                lock (_lockObj) {
                    if (_pendingRegister) {
                        _pendingRegister = false;
                        _touchForm.Register();
                    }
                }
            });
        }
    }
}
