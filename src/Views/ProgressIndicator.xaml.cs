/*
 * A progress indicator control whose animation runs only while it is visible. The constructor
 * makes the control its own data context, so its XAML can bind to ProgressColour, and it hooks
 * visibility changes. Each visibility change queues work on the dispatcher that starts or stops
 * the storyboard keyed "animate" in the control's resources.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace PublishingManager5.Views
{
    public partial class ProgressIndicator : UserControl
    {
        public static readonly DependencyProperty ProgressColourProperty =
            DependencyProperty.RegisterAttached("ProgressColour", typeof(Brush), typeof(ProgressIndicator), new UIPropertyMetadata(null));

        public ProgressIndicator()
        {
            this.InitializeComponent();
            this.DataContext = this;

            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(StartStopAnimation);
        }
        public Brush ProgressColour
        {
            get
            {
                return (Brush)GetValue(ProgressColourProperty);
            }
            set
            {
                SetValue(ProgressColourProperty, value);
            }
        }
        private void StartStopAnimation(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                Storyboard s = this.Resources["animate"] as Storyboard;
                if ((bool)e.NewValue) s.Begin();
                else s.Stop();
            }));
        }
    }
}
