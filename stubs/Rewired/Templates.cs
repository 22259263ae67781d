// Stand-in for Rewired's controller templates and the attribute on its generated action-id constants.
using System;

namespace Rewired
{
    public interface IControllerTemplateElement { }

    public interface IControllerTemplateAxis : IControllerTemplateElement { }

    public interface IControllerTemplate { }
}

namespace Rewired.Dev
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ActionIdFieldInfo : Attribute
    {
        public string categoryName;
        public string friendlyName;
    }
}
