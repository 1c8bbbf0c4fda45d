/*
 * Extension method that reads a WPF binding's current source value by reflection on the named
 * property and casts it to T.
 */
using System.Reflection;
using System.Windows.Controls;

namespace MPA.Shared {
    public static class Utility {        
        public static T EvaluateBindingExpression<T>(this System.Windows.Data.BindingExpression bindingExpr) {
            // A null source, an unknown property name or a mismatched type throws here.
            return (T)bindingExpr.ResolvedSource.GetType()
                .GetProperty(bindingExpr.ResolvedSourcePropertyName)
                .GetValue(bindingExpr.ResolvedSource);
        }
    }
}
