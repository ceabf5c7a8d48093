/*
 * Binds a MainWindowViewModel to the window's outlets. The controller creates the view model when
 * the view loads, subscribes to its PropertyChanged event, and copies each changed property into
 * the matching control on the main thread. A forced call with a property name that matches no case
 * refreshes every control once at startup. The Next and Prev actions push the text field's current
 * value into CodeValue before stepping the view model's state machine; Reset restarts it without
 * doing so.
 */
using System;
using System.ComponentModel;
using AppKit;
using CoreGraphics;
using Foundation;
using DalriNia.ViewModels;
using static AppKit.NSColorSpace;

namespace DalriNia
{
    [Register("ViewController")]
    public class ViewController : NSViewController
    {
        /// <summary>
        /// This is null until ViewDidLoad assigns it, so every handler below depends on the view
        /// having loaded.
        /// </summary>
        MainWindowViewModel viewModel;

        public ViewController(IntPtr handle) : base(handle)
        {
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            this.viewModel = new MainWindowViewModel();
            // Subscribing before the forced refresh means later changes are caught, while the
            // refresh shows the values the view model already holds.
            this.viewModel.PropertyChanged += ViewModel_PropertyChanged;
            UiInitForced();
        }

        public override NSObject RepresentedObject
        {
            get
            {
                return base.RepresentedObject;
            }
            set
            {
                // Update the view, if already loaded.
                base.RepresentedObject = value;
            }
        }

        private void UiInitForced()
        {
            // "UiInitForced" matches no case, so the default branch runs and writes every control.
            // The sender is null because the handler never reads it.
            this.ViewModel_PropertyChanged(null, new PropertyChangedEventArgs("UiInitForced"));
        }

        void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // AppKit controls must be updated on the main thread, and the event fires on whichever
            // thread set the property, so the whole switch is queued through InvokeOnMainThread.
            this.InvokeOnMainThread(() =>
            {
                // Case strings must equal the view model's property names, because BaseViewModel
                // raises events with CallerMemberName. Renaming a property without renaming its
                // case sends that change to the default branch.
                switch (e.PropertyName)
                {
                    case "MainLabel":
                        MainLabel.StringValue = viewModel.MainLabel;
                        break;
                    case "ImageDescription":
                        ImageDescription.StringValue = viewModel.ImageDescription;
                        break;
                    case "InsertCodeHere":
                        InsertCodeHere.StringValue = viewModel.InsertCodeHere;
                        break;
                    case "CodeValue":
                        CodeTextField.StringValue = viewModel.CodeValue;
                        break;
                    case "MainImage":
                        // The image is looked up by name, so MainImage holds an image name rather
                        // than the image itself.
                        MainImageCell.Image = NSImage.ImageNamed(viewModel.MainImage);
                        break;
                    case "PrevIsVisible":
                        PrevButton.Hidden = !viewModel.PrevIsVisible;
                        break;
                    case "RestartIsVisible":
                        ResetButton.Hidden = !viewModel.RestartIsVisible;
                        break;
                    case "NextIsVisible":
                        NextButton.Hidden = !viewModel.NextIsVisible;
                        break;
                    case "CodeVisibility":
                        InsertCodeHere.Hidden = !viewModel.CodeVisibility;
                        // Hiding the code also disables the text field and hides its control view,
                        // so no code can be typed while the prompt is hidden.
                        if(!viewModel.CodeVisibility)
                        {
                            CodeTextField.Enabled = false;
                            CodeTextField.ControlView.Hidden = true;
                        } 
                        else
                        {
                            CodeTextField.Enabled = true;
                            CodeTextField.ControlView.Hidden = false;
                        }
                        break;
                    case "AppLoading":
                        // Only visibility follows AppLoading; StartAnimation is called in both
                        // cases.
                        CircularProgressIndicator.Hidden = !viewModel.AppLoading;
                        CircularProgressIndicator.StartAnimation(CircularProgressIndicator);
                        break;
                    // Besides refreshing every control, this branch gives the image a
                    // half-transparent white background (RGB 1, 1, 1 with alpha 0.5). The
                    // single-property MainImage case does not set that background.
                    default:
                        MainLabel.StringValue = viewModel.MainLabel;
                        MainImageCell.Image = NSImage.ImageNamed(viewModel.MainImage);
                        MainImageCell.Image.BackgroundColor = NSColor.FromRgba(1, 1, 1, 0.5f);
                        PrevButton.Hidden = !viewModel.PrevIsVisible;
                        ResetButton.Hidden = !viewModel.RestartIsVisible;
                        NextButton.Hidden = !viewModel.NextIsVisible;
                        CircularProgressIndicator.Hidden = !viewModel.AppLoading;
                        CircularProgressIndicator.StartAnimation(CircularProgressIndicator);
                        ImageDescription.StringValue = viewModel.ImageDescription;
                        InsertCodeHere.StringValue = viewModel.InsertCodeHere;
                        CodeTextField.StringValue = viewModel.CodeValue;
                        InsertCodeHere.Hidden = !viewModel.CodeVisibility;
                        if (!viewModel.CodeVisibility)
                        {
                            CodeTextField.Enabled = false;
                            CodeTextField.ControlView.Hidden = true;
                        }
                        else
                        {
                            CodeTextField.Enabled = true;
                            CodeTextField.ControlView.Hidden = false;
                        }
                        break;
                }
            });
        }

        /// <summary>
        /// AppKit fills these outlet properties from the interface file when the view loads,
        /// matching them by name.
        /// </summary>
        [Outlet]
        NSProgressIndicator CircularProgressIndicator { get; set; }

        [Outlet]
        NSTextFieldCell CodeTextField { get; set; }

        [Outlet]
        NSTextFieldCell DummyLabel { get; set; }

        [Outlet]
        NSTextFieldCell ImageDescription { get; set; }

        [Outlet]
        NSTextField InsertCodeHere { get; set; }

        [Outlet]
        NSTextField MainImage { get; set; }

        [Outlet]
        NSImageCell MainImageCell { get; set; }

        [Outlet]
        NSTextField MainLabel { get; set; }

        [Outlet]
        NSView MainView { get; set; }

        [Outlet]
        NSButton NextButton { get; set; }

        [Outlet]
        NSButton PrevButton { get; set; }

        [Outlet]
        NSButton ResetButton { get; set; }

        [Action("CodeTextChanged:")]
        private void CodeTextChanged(NSTextFieldCell sender)
        {
            // This keeps CodeValue in step with the text field whenever the field sends its
            // action.
            viewModel.CodeValue = CodeTextField.StringValue;
        }

        [Action("NextButtonAction:")]
        void NextButtonAction(NSObject sender)
        {
            // The field is copied into CodeValue first, so the state machine sees the latest typed
            // code even if the field's own action has not fired.
            viewModel.CodeValue = CodeTextField.StringValue;
            // Next passes true and Prev passes false to the same method.
            viewModel.ChangeStateMachine(true);
        }

        [Action("PrevButtonAction:")]
        void PrevButtonAction(NSObject sender)
        {
            viewModel.CodeValue = CodeTextField.StringValue;
            viewModel.ChangeStateMachine(false);
        }

        [Action("ResetButtonAction:")]
        void ResetButtonAction(NSObject sender)
        {
            // Unlike Next and Prev, Reset does not copy the text field into CodeValue first.
            viewModel.RestartStateMachine();
        }

        /// <summary>
        /// Each outlet's native wrapper is disposed and its property cleared. The null checks let
        /// this run even when an outlet was never connected or was already released.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (CircularProgressIndicator != null)
            {
                CircularProgressIndicator.Dispose();
                CircularProgressIndicator = null;
            }
            if (CodeTextField != null)
            {
                CodeTextField.Dispose();
                CodeTextField = null;
            }
            if (DummyLabel != null)
            {
                DummyLabel.Dispose();
                DummyLabel = null;
            }
            if (ImageDescription != null)
            {
                ImageDescription.Dispose();
                ImageDescription = null;
            }
            if (InsertCodeHere != null)
            {
                InsertCodeHere.Dispose();
                InsertCodeHere = null;
            }
            if (MainImage != null)
            {
                MainImage.Dispose();
                MainImage = null;
            }
            if (MainImageCell != null)
            {
                MainImageCell.Dispose();
                MainImageCell = null;
            }
            if (MainLabel != null)
            {
                MainLabel.Dispose();
                MainLabel = null;
            }
            if (MainView != null)
            {
                MainView.Dispose();
                MainView = null;
            }
            if (NextButton != null)
            {
                NextButton.Dispose();
                NextButton = null;
            }
            if (PrevButton != null)
            {
                PrevButton.Dispose();
                PrevButton = null;
            }
            if (ResetButton != null)
            {
                ResetButton.Dispose();
                ResetButton = null;
            }
        }
    }
}
