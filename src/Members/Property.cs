/*
 * Wraps a PropertyInfo, passing type, writability, reads and writes straight to reflection;
 * writability is just whether a setter exists, and indexer arguments are never supplied.
 */
using System;
using System.Reflection;

namespace Cyvatra.Libraries.CSharp.Tools.Members;

internal class Property : WMemberInfo<PropertyInfo>
{
    /// <inheritdoc />
    public override Type Type => Member.PropertyType;

    /// <inheritdoc />
    public override bool CanWrite => Member.CanWrite;

    #region Constructor

    /// <inheritdoc />
    internal Property(PropertyInfo property)
        : base(property)
    {
        return;
    }

    #endregion

    #region Functionality

    /// <inheritdoc />
    public override object GetValue(object instance)
    {
        return Member.GetValue(instance);
    }

    /// <inheritdoc />
    public override void SetValue(object instance, object value)
    {
        Member.SetValue(instance, value);
        return;
    }

    #endregion
}
