/*
 * Declares five attached properties that let any dependency object carry a watermark string, a
 * popup visibility, validation text, empty-input validation text and the visibility of that
 * empty-input message. Each one is registered with a static Get and Set pair through which XAML
 * and code read and write it. String properties default to an empty string and visibility
 * properties to Collapsed. Only EmptyValidationVisibility has a change callback.
 */
using System.Windows;
using Microsoft.Win32;
using System.Windows.Controls;
using System.Windows.Interop;

namespace NorviLio.View.Controls
{
    public class TextBoxManager : DependencyObject
    {
        //为TextBox添加WaterMask属性
        public static readonly DependencyProperty WaterMarkProperty =
            DependencyProperty.RegisterAttached("WaterMark", typeof(string), typeof(TextBoxManager), new PropertyMetadata(""));
        /// <summary>
        /// XAML resolves an attached property through static Get and Set methods named after the
        /// registered name, so renaming either side alone breaks markup that uses
        /// TextBoxManager.WaterMark.
        /// </summary>
        public static string GetWaterMark(DependencyObject obj)
        {
            return (string)obj.GetValue(WaterMarkProperty);
        }
        public static void SetWaterMark(DependencyObject obj, string value)
        {
            obj.SetValue(WaterMarkProperty, value);
        }

        /// <summary>
        /// Defaults to Collapsed, so the value stays Collapsed on an element until something sets
        /// it there.
        /// </summary>
        public static readonly DependencyProperty PopVisibilityProperty =
            DependencyProperty.RegisterAttached("PopVisibility", typeof(Visibility), typeof(TextBoxManager), new PropertyMetadata(System.Windows.Visibility.Collapsed));
        public static Visibility GetPopVisibility(DependencyObject obj)
        {
            return (Visibility)obj.GetValue(PopVisibilityProperty);
        }
        public static void SetPopVisibility(DependencyObject obj, Visibility value)
        {
            obj.SetValue(PopVisibilityProperty, value);
        }

        /// <summary>
        /// The text is stored per element; nothing in this class reads it, so whether it is
        /// displayed depends on whatever template binds to it.
        /// </summary>
        public static readonly DependencyProperty ValidationTextProperty =
            DependencyProperty.RegisterAttached("ValidationText", typeof(string), typeof(TextBoxManager), new PropertyMetadata(""));
        public static string GetValidationText(DependencyObject obj)
        {
            return (string)obj.GetValue(ValidationTextProperty);
        }
        public static void SetValidationText(DependencyObject obj, string value)
        {
            obj.SetValue(ValidationTextProperty, value);
        }

        public static readonly DependencyProperty EmptyValidationTextProperty =
            DependencyProperty.RegisterAttached("EmptyValidationText", typeof(string), typeof(TextBoxManager), new PropertyMetadata(""));
        public static string GetEmptyValidationText(DependencyObject obj)
        {
            return (string)obj.GetValue(EmptyValidationTextProperty);
        }
        public static void SetEmptyValidationText(DependencyObject obj, string value)
        {
            obj.SetValue(EmptyValidationTextProperty, value);
        }

        /// <summary>
        /// Registered with a change callback, which runs for each element whose value differs from
        /// its previous one.
        /// </summary>
        public static readonly DependencyProperty EmptyValidationVisibilityProperty =
            DependencyProperty.RegisterAttached("EmptyValidationVisibility", typeof(Visibility), typeof(TextBoxManager), new PropertyMetadata(System.Windows.Visibility.Collapsed, OnEmptyValidationVisibilityChanged));

        public static Visibility GetEmptyValidationVisibility(DependencyObject obj)
        {
            return (Visibility)obj.GetValue(EmptyValidationVisibilityProperty);
        }
        public static void SetEmptyValidationVisibility(DependencyObject obj, Visibility value)
        {
            obj.SetValue(EmptyValidationVisibilityProperty, value);
        }

        private static void OnEmptyValidationVisibilityChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var visibility = (Visibility)e.NewValue;
        }
    }
}
