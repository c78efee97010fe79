using System;
using System.Reflection;

namespace Cyvatra.Libraries.CSharp.Tools.Members;

/// <summary>
/// Wraps a FieldInfo; every field, readonly instance ones included, reports itself writable, but for
/// constants and static readonly fields, which reflection cannot set.
/// </summary>
internal class Field : WMemberInfo<FieldInfo>
{
    /// <inheritdoc />
    public override Type Type => Member.FieldType;

    /// <inheritdoc />
    public override bool CanWrite => !Member.IsLiteral && !(Member.IsStatic && Member.IsInitOnly);

    #region Constructor

    /// <inheritdoc />
    internal Field(FieldInfo member)
        : base(member)
    {
        return;
    }

    #endregion

    #region Functionality

    /// <inheritdoc />
    public override object GetValue(object instance)
    {
        // A null instance is accepted only for static fields; instance fields require an object of
        // the declaring type.
        return Member.GetValue(instance);
    }

    /// <inheritdoc />
    public override void SetValue(object instance, object value)
    {
        // No conversion is done, so value must already be assignable to the field type.
        Member.SetValue(instance, value);
        return;
    }

    #endregion
}
