// Stand-in for the Omu.ValueInjecter package (not served by the package registry here).
// Only the member the Core calls: InjectFrom copies each public readable property of the source
// to the target's writable property of the same name and type, without flattening.
using System.Linq;

namespace Omu.ValueInjecter
{
    public static class ObjectExtensions
    {
        public static object InjectFrom(this object target, object source)
        {
            if (target == null || source == null)
            {
                return target;
            }

            var targetProperties = target.GetType().GetProperties().Where(p => p.CanWrite && p.GetSetMethod() != null);
            foreach (var targetProperty in targetProperties)
            {
                var sourceProperty = source.GetType().GetProperty(targetProperty.Name);
                if (sourceProperty != null && sourceProperty.CanRead && sourceProperty.GetGetMethod() != null
                    && sourceProperty.PropertyType == targetProperty.PropertyType
                    && sourceProperty.GetIndexParameters().Length == 0 && targetProperty.GetIndexParameters().Length == 0)
                {
                    targetProperty.SetValue(target, sourceProperty.GetValue(source));
                }
            }

            return target;
        }
    }
}
