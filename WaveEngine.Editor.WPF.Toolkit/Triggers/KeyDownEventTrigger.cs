namespace WaveEngine.Editor.WPF.Toolkit.Triggers
{
    using System.Windows;
    using System.Windows.Input;
    using Microsoft.Xaml.Behaviors;
    using EventTrigger = Microsoft.Xaml.Behaviors.EventTrigger;

    /// <summary>
    /// Trigger raised when a key is down
    /// </summary>
    public class KeyDownEventTrigger : EventTrigger
    {
        /// <summary>
        /// Identifies the VisibleElement dependency property
        /// </summary>
        public static readonly DependencyProperty VisibleElementProperty =
            DependencyProperty.Register("VisibleElement", typeof(UIElement), typeof(KeyDownEventTrigger), new PropertyMetadata(null));

        /// <summary>
        /// Identifies the IsDisabled dependency property
        /// </summary>
        public static readonly DependencyProperty IsDisabledProperty =
           DependencyProperty.Register("IsDisabled", typeof(bool), typeof(KeyDownEventTrigger), new PropertyMetadata(false));

        /// <summary>
        /// Initializes a new instance of the <see cref="KeyDownEventTrigger"/>
        /// </summary>
        public KeyDownEventTrigger()
            : base("KeyDown")
        {
        }

        /// <summary>
        /// Gets or sets the Key 
        /// </summary>
        public Key? Key { get; set; }

        /// <summary>
        /// Gets or sets a value that indicates whether the trigger is disabled.
        /// </summary>
        public bool IsDisabled
        {
            get { return (bool)this.GetValue(IsDisabledProperty); }
            set { this.SetValue(IsDisabledProperty, value); }
        }

        /// <summary>
        /// Gets or sets the Modifier
        /// </summary>
        public ModifierKeys? Modifier { get; set; }

        /// <summary>
        /// Gets or sets a value that indicates when the element is visible to enable the trigger.
        /// </summary>
        public UIElement VisibleElement
        {
            get { return (UIElement)this.GetValue(VisibleElementProperty); }
            set { this.SetValue(VisibleElementProperty, value); }
        }

        /// <see cref="EventTrigger.OnEvent"/>
        protected override void OnEvent(System.EventArgs eventArgs)
        {
            // Checked first, so a disabled trigger never marks the key as handled.
            if (this.IsDisabled)
            {
                return;
            }

            if (eventArgs is KeyEventArgs key)
            {
                // Key is nullable. When it is unset the comparison is false, so the trigger never
                // fires.
                if (key.Key == this.Key)
                {
                    // With no VisibleElement there is no visibility gate. Otherwise a hidden,
                    // collapsed or not-shown element suppresses the trigger.
                    if ((this.VisibleElement == null) || this.VisibleElement.IsVisible)
                    {
                        // HasFlag accepts extra modifiers: Modifier = Control also fires on
                        // Ctrl+Shift+Key. With no Modifier, any combination matches.
                        if (!this.Modifier.HasValue || key.KeyboardDevice.Modifiers.HasFlag(this.Modifier))
                        {
                            base.InvokeActions(eventArgs);
                            // Set only after the actions run, which stops other handlers from
                            // reacting to the same KeyDown.
                            key.Handled = true;
                        }
                    }
                }
            }
        }
    }
}
