/*
 * Declares two marker attributes with no behaviour of their own: RazorSectionAttribute for methods
 * or parameters, and HtmlAttributeValueAttribute for members, carrying an attribute name.
 */
namespace DalreMex.Annotations
{
    using System;

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter, Inherited = true)]
    public sealed class RazorSectionAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter, Inherited = true)]
    public sealed class HtmlAttributeValueAttribute : Attribute
    {
        /// <summary>
        /// The name is stored as passed in, and the private setter keeps it fixed after
        /// construction.
        /// </summary>
        public HtmlAttributeValueAttribute([NotNull] string name)
        {
            this.Name = name;
        }
        [NotNull]
        public string Name { get; private set; }
    }
}
