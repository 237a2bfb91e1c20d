/*
 * Gives the XAML loader reflection access to members of this assembly it could not reach directly.
 * It builds objects through public or non-public constructors, reads and writes properties with a
 * given culture, and adds event handlers. It makes delegates by calling a non-public
 * _CreateDelegate method that the target type must define. Each override forwards to one
 * reflection call and adds no checks.
 */
using System;
using System.Reflection;
using System.Windows.Markup;
using System.Globalization;
using System.ComponentModel;


namespace XamlGeneratedNamespace {
  
    /// <summary>
    /// GeneratedInternalTypeHelper
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCode()]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public sealed class GeneratedInternalTypeHelper : InternalTypeHelper {
        
        /// <summary>
        /// Public and NonPublic together let a constructor of any access level be chosen. With no
        /// arguments passed, the parameterless one is used.
        /// </summary>
        protected override object CreateInstance(System.Type type, CultureInfo culture) {
            return System.Activator.CreateInstance(type, ((System.Reflection.BindingFlags)(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.CreateInstance)), null, null, culture);
        }
        
        protected override object GetPropertyValue(System.Reflection.PropertyInfo propertyInfo, object target, CultureInfo culture) {
            return propertyInfo.GetValue(target, System.Reflection.BindingFlags.Default, null, null, culture);
        }
        
        protected override void SetPropertyValue(System.Reflection.PropertyInfo propertyInfo, object target, object value, CultureInfo culture) {
            propertyInfo.SetValue(target, value, System.Reflection.BindingFlags.Default, null, null, culture);
        }
        
        protected override System.Delegate CreateDelegate(System.Type delegateType, object target, string handler) {
            // InvokeMember throws MissingMethodException when the target's runtime type has no
            // such instance method.
            return ((System.Delegate)(target.GetType().InvokeMember("_CreateDelegate", (System.Reflection.BindingFlags.InvokeMethod | (System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)), null, target, new object[] {
                        delegateType,
                        handler}, null)));
        }
        
        protected override void AddEventHandler(System.Reflection.EventInfo eventInfo, object target, System.Delegate handler) {
            eventInfo.AddEventHandler(target, handler);
        }
    }
}
