using System.Windows;

namespace Zenlelio.Micro.SuiteInstaller.Base.Utilities
{
    /// <summary>
    /// Provides a data bindable object (also with data context).
    /// Because UserControls and other controls does not allow to bind external data directly to properties inside a usercontrol.
    /// Because UserControls create a new instance for their properties.
    /// However, if a reference type is given and a datacontext, we pass a reference to the userControl to write it's data.
    /// </summary>
    public class BindingProxy : Freezable
    {
        /// <summary>
        /// Freezable requires subclasses to supply a fresh instance for cloning. Freezables
        /// declared as resources still take part in binding and inherit the data context, which
        /// plain objects there do not.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new BindingProxy();
        }

        public object Data
        {
            get => GetValue(DataProperty);
            set => SetValue(DataProperty, value);
        }

        // Using a DependencyProperty as the backing store for Data.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register("Data", typeof(object), typeof(BindingProxy));
    }
}
