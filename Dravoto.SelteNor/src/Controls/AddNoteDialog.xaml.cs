/*
 * Defines a reusable note-entry view whose texts and Cancel/Save actions are bindable properties,
 * so a page or view model supplies them through bindings. Each property wraps GetValue/SetValue
 * and skips SetValue when the new value equals the current one. Setting Subtitle or Message
 * through its wrapper also recomputes the matching Has flag. The class stores the commands but
 * never executes them itself.
 */
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dravoto.SelteNor.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddNoteDialog : ContentView
    {
        public AddNoteDialog()
        {
            // Loads the compiled XAML layout, so it must run before any element declared in that
            // markup is used.
            InitializeComponent();
        }

        /// <summary>
        /// Defaults to two-way binding, so a change made inside the view is pushed back to the
        /// bound source; the default value is an empty string, not null.
        /// </summary>
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create("Text", typeof(string), typeof(AddNoteDialog), string.Empty,
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: HandleTextPropertyChanged);

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            // String inequality compares contents, so assigning an equal string causes no property
            // change notification.
            set { if (Text != value) SetValue(TextProperty, value); }
        }

        /// <summary>
        /// The property system calls this after Text changes; it takes no action, so any side
        /// effect of a text change belongs here.
        /// </summary>
        private static void HandleTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
        }

        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create("Title", typeof(string), typeof(AddNoteDialog), string.Empty,
                defaultBindingMode: BindingMode.TwoWay);

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { if (Title != value) SetValue(TitleProperty, value); }
        }

        public static readonly BindableProperty SubtitleProperty =
            BindableProperty.Create("Subtitle", typeof(string), typeof(AddNoteDialog), string.Empty,
                defaultBindingMode: BindingMode.TwoWay);

        public string Subtitle
        {
            get { return (string)GetValue(SubtitleProperty); }
            set
            {
                if (Subtitle != value)
                {
                    SetValue(SubtitleProperty, value);
                    // Derives the flag from the new value: null or "" gives false, "Draft" gives
                    // true; this setter is the only place here that updates it.
                    HasSubtitle = !string.IsNullOrEmpty(value);
                }
            }
        }

        public static readonly BindableProperty HasSubtitleProperty =
            BindableProperty.Create("HasSubtitle", typeof(bool), typeof(AddNoteDialog), true,
                defaultBindingMode: BindingMode.TwoWay);

        public bool HasSubtitle
        {
            get { return (bool)GetValue(HasSubtitleProperty); }
            set { if (HasSubtitle != value) SetValue(HasSubtitleProperty, value); }
        }

        public static readonly BindableProperty MessageProperty =
            BindableProperty.Create("Message", typeof(string), typeof(AddNoteDialog), string.Empty,
                defaultBindingMode: BindingMode.TwoWay);

        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set
            {
                if (Message != value)
                {
                    SetValue(MessageProperty, value);
                    // Same rule as Subtitle: an empty or null message sets HasMessage to false.
                    HasMessage = !string.IsNullOrEmpty(value);
                }
            }
        }

        public static readonly BindableProperty HasMessageProperty =
            BindableProperty.Create("HasMessage", typeof(bool), typeof(AddNoteDialog), true,
                defaultBindingMode: BindingMode.TwoWay);

        public bool HasMessage
        {
            get { return (bool)GetValue(HasMessageProperty); }
            set { if (HasMessage != value) SetValue(HasMessageProperty, value); }
        }

        public static BindableProperty CancelCommandProperty =
            BindableProperty.Create("CancelCommand", typeof(ICommand), typeof(AddNoteDialog), null, BindingMode.TwoWay,
                propertyChanged: HandleCancelCommandPropertyChanged);

        public ICommand CancelCommand
        {
            get { return (ICommand)GetValue(CancelCommandProperty); }
            // ICommand values compare by reference, so reassigning the same instance is skipped
            // while any different instance is stored.
            set { if (CancelCommand != value) SetValue(CancelCommandProperty, value); }
        }

        private static void HandleCancelCommandPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
        }

        public static BindableProperty SaveCommandProperty =
            BindableProperty.Create("SaveCommand", typeof(ICommand), typeof(AddNoteDialog), null, BindingMode.TwoWay,
                propertyChanged: HandleSaveCommandPropertyChanged);

        public ICommand SaveCommand
        {
            get { return (ICommand)GetValue(SaveCommandProperty); }
            set { if (SaveCommand != value) SetValue(SaveCommandProperty, value); }
        }

        /// <summary>
        /// The property system calls this after SaveCommand changes; it takes no action.
        /// </summary>
        private static void HandleSaveCommandPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
        }
    }
}
