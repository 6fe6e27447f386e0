/*
 * A user control that keeps a color list (cbColor) in step with two two-way dependency properties,
 * SelectedColor and SelectedColorString. A change to SelectedColor is formatted as text and
 * written to SelectedColorString. A change to SelectedColorString is parsed, matched against the
 * named colors, and the matching list entry is selected; if nothing matches, a single
 * "UserDefined" entry is added for it. Change listeners exist only between Loaded and Unloaded,
 * and Loaded pushes the current string into the list once. The named colors come from one static
 * list, built by reflection over Colors and shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TaldaRio.WPF.UI
{
    /// <summary>
    /// Interaktionslogik für ColorPicker.xaml
    /// </summary>
    public partial class ColorPicker : UserControl
    {
        /// <summary>
        /// Defaults to AliceBlue and binds two-way by default, so a XAML binding writes the user's
        /// choice back to its source without setting Mode.
        /// </summary>
        public static DependencyProperty SelectedColorProperty = DependencyProperty.Register("SelectedColor",
                                                                                            typeof (Color),
                                                                                            typeof (ColorPicker),
                                                                                            new FrameworkPropertyMetadata
                                                                                                (Colors.AliceBlue,
                                                                                                 FrameworkPropertyMetadataOptions
                                                                                                     .BindsTwoWayByDefault));

        /// <summary>
        /// Starts as null and binds two-way by default; whatever it holds when Loaded fires is
        /// passed to SetColorString as the initial color.
        /// </summary>
        public static DependencyProperty SelectedColorStringProperty = DependencyProperty.Register("SelectedColorString",
                                                                                                  typeof (string),
                                                                                                  typeof (ColorPicker),
                                                                                                  new FrameworkPropertyMetadata
                                                                                                      (null,
                                                                                                       FrameworkPropertyMetadataOptions
                                                                                                           .BindsTwoWayByDefault));

        /// <summary>
        /// Built once when the type initializes and shared by every ColorPicker; SetColorString
        /// searches it first for a named entry that equals a color.
        /// </summary>
        public static List<ColorInfo> DefaultColors = BuildList();

        /// <summary>
        /// Per-instance list made of the shared default entries plus at most one custom entry; it
        /// is filled, and made the items source, only when a color first arrives that has no named
        /// match.
        /// </summary>
        ObservableCollection<ColorInfo> AllColors = new ObservableCollection<ColorInfo>();

        /// <summary>
        /// Formats SelectedColor as text for SelectedColorString.
        /// </summary>
        ColorConverter colorConverter = new ColorConverter();
        DependencyPropertyDescriptor SelectedColorDependencyPropertyDescriptor;
        DependencyPropertyDescriptor SelectedColorStringDependencyPropertyDescriptor;
        /// <summary>
        /// The entry that currently stands for a color with no name, kept so it can be removed
        /// before the next custom color is added.
        /// </summary>
        ColorInfo CustomColor = null;

        /// <summary>
        /// Property listeners are not attached here; they are attached on Loaded and removed on
        /// Unloaded.
        /// </summary>
        public ColorPicker()
        {
            InitializeComponent();

            this.Loaded += new RoutedEventHandler(ColorPicker_Loaded);
            this.Unloaded += new RoutedEventHandler(ColorPicker_Unloaded);
        }

        /// <summary>
        /// Get and set the selected color
        /// </summary>
        public Color SelectedColor
        {
            get { return (Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        /// <summary>
        /// Set the color with a string representation for it, i.e #1234567F
        /// </summary>
        public string SelectedColorString
        {
            get { return (string)GetValue(SelectedColorStringProperty); }
            set { SetValue(SelectedColorStringProperty, value); }
        }

        /// <summary>
        /// Sets a color based on the specified string value, formatted like #1234567F (RGB with Alpha), #1234567 (RGB), #012 (Shortform of RGB where each value is just RGB 0..F, which is multiplicated to get to the byte value)
        /// See http://msdn.microsoft.com/en-us/library/aa358797(v=vs.85).aspx
        /// </summary>
        /// <param name="value"></param>
        private void SetColorString(string value)
        {
            // The text is parsed by General.ConvertColorHtmlString, and the resulting Color is
            // compared with the named colors by value.
            Color color = General.ConvertColorHtmlString(value);
            ColorInfo ci = null;

            //Search Internal Colors
            foreach (ColorInfo colorInfo in DefaultColors)
            {
                // The first equal entry in DefaultColors wins, so a color value shared by two
                // names always selects the earlier one in the list.
                if (colorInfo.Color.Equals(color))
                {
                    ci = colorInfo;
                    break;
                }
            }

            if (ci == null)
            {
                // The defaults are copied in only once; later custom colors reuse the filled list.
                if (AllColors.Count == 0)
                {
                    foreach (ColorInfo colorInfo in DefaultColors)
                        AllColors.Add(colorInfo);
                }
                // Dropping the previous custom entry keeps at most one "UserDefined" item in the
                // list.
                if (CustomColor != null)
                    AllColors.Remove(CustomColor);

                ci = new ColorInfo() {Color = color, Name = "UserDefined"};
                // AllColors holds the same ColorInfo instances as DefaultColors, so a later named
                // match still selects an item that exists in the new items source.
                cbColor.ItemsSource = AllColors;
                AllColors.Add(ci);
                CustomColor = ci;
            }

            // Selects either the named entry that was found or the custom entry that was just
            // added.
            cbColor.SelectedItem = ci;
        }

        private static List<ColorInfo> BuildList()
        {
            var ret = new List<ColorInfo>();
            // Takes every public static property of Colors and turns its name back into a Color
            // through ColorConverter, so each entry's name is the property name.
            foreach (var prop in typeof(Colors).GetProperties())
            {
                ret.Add(new ColorInfo {Name = prop.Name, Color = (Color) ColorConverter.ConvertFromString(prop.Name)});
            }

            return ret;
        }

        private void ColorPicker_Loaded(object sender, RoutedEventArgs e)
        {
            SelectedColorDependencyPropertyDescriptor =
                DependencyPropertyDescriptor.FromProperty(ColorPicker.SelectedColorProperty, typeof (ColorPicker));
            // Removing before adding stops a second Loaded event from attaching the same listener
            // twice.
            SelectedColorDependencyPropertyDescriptor.RemoveValueChanged(this, SelectedColorPropertyChanged);
            SelectedColorDependencyPropertyDescriptor.AddValueChanged(this, SelectedColorPropertyChanged);

            SelectedColorStringDependencyPropertyDescriptor =
                DependencyPropertyDescriptor.FromProperty(ColorPicker.SelectedColorStringProperty, typeof(ColorPicker));
            SelectedColorStringDependencyPropertyDescriptor.RemoveValueChanged(this, SelectedColorStringPropertyChanged);
            SelectedColorStringDependencyPropertyDescriptor.AddValueChanged(this, SelectedColorStringPropertyChanged);

            // Syncs the list with the current string once, because a value set before Loaded
            // raised no change notification.
            SelectedColorStringPropertyChanged(sender, e);
        }

        private void ColorPicker_Unloaded(object sender, RoutedEventArgs e)
        {
            // The descriptors are only assigned in Loaded, so they are null if the control unloads
            // without having loaded.
            if (SelectedColorDependencyPropertyDescriptor != null)
                SelectedColorDependencyPropertyDescriptor.RemoveValueChanged(this, SelectedColorPropertyChanged);
            if (SelectedColorStringDependencyPropertyDescriptor != null)
                SelectedColorStringDependencyPropertyDescriptor.RemoveValueChanged(this, SelectedColorStringPropertyChanged);
        }

        /// <summary>
        /// Called if the SelectedColor Dependency Property is changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SelectedColorPropertyChanged(object sender, EventArgs e)
        {
            // Writing SelectedColorString triggers SelectedColorStringPropertyChanged, so a new
            // SelectedColor ends up selecting its entry through SetColorString.
            SelectedColorString = colorConverter.ConvertToString(SelectedColor);
        }

        /// <summary>
        /// Called if the SelectedColorString Dependency Property is changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void SelectedColorStringPropertyChanged(object sender, EventArgs e)
        {
            // Runs on every SelectedColorString change and selects or creates the matching entry.
            SetColorString(SelectedColorString);
        }
    }
}
