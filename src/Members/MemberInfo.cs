using System;
using System.Collections.Generic;
using System.Reflection;

namespace Cyvatra.Libraries.CSharp.Tools.Members;

/// <summary>
/// Common read/write wrapper over a property or a field, so callers treat both alike.
/// </summary>
public abstract class MemberInfo
{
    #region Abstractions

    /// <see cref="PropertyInfo.PropertyType"/> or <see cref="FieldInfo.FieldType"/>
    public abstract Type Type { get; }

    /// <summary>
    /// Indicates writable property/field
    /// </summary>
    public abstract bool CanWrite { get; }

    /// <summary>
    /// Gets the value of the current property/field on a specific object
    /// </summary>
    /// <param name="instance">The object whose property/field value will be returned</param>
    /// <returns>The value of the property and field</returns>
    public abstract object GetValue(object instance);

    /// <summary>
    /// Sets the property/field value of a specific object.
    /// </summary>
    /// <param name="instance">The object whose property/field value will be set.</param>
    /// <param name="value">The new property/field value</param>
    public abstract void SetValue(object instance, object value);

    #endregion

    #region Helpers

    /// <summary>
    /// Gets <see cref="MemberInfo.Name" />
    /// </summary>
    public string Name
    {
        get { return BaseMember.Name; }
    }

    /// <summary>
    /// Gets <see cref="MemberInfo.DeclaringType" />
    /// </summary>
    public Type DeclaringType
    {
        get { return BaseMember.DeclaringType; }
    }

    #endregion

    #region Fields

    /// <summary>
    /// Base member instance: <see cref="PropertyInfo"/> or <see cref="FieldInfo"/>
    /// Simple, for object-oriented use
    /// </summary>
    protected System.Reflection.MemberInfo BaseMember { get; private set; }

    #endregion

    #region Constructor

    protected MemberInfo(System.Reflection.MemberInfo member)
    {
        BaseMember = member;

        return;
    }

    #endregion

    #region Functionality

    /// <summary>
    /// Gets the value of the current property/field on a specific object
    /// </summary>
    /// <typeparam name="TCast">The type to which the value cast will be.</typeparam>
    /// <param name="instance">The object whose property/field value will be returned</param>
    /// <returns>A cast to <see cref="TCast"/> property/field value</returns>
    /// <exception cref="InvalidCastException"></exception>
    public TCast GetValue<TCast>(object instance)
    {
        // Throws InvalidCastException when the value is null, because a null never matches the
        // type pattern, even for reference or nullable TCast.
        object value = GetValue(instance);

        if (value is TCast result)
        {
            return result;
        }

        // Reached for a null value as well as for a value of an unrelated type.
        throw new InvalidCastException("Bad type for casting.");
    }

    /// <inheritdoc />
    public bool IsDefined(Type attributeType, bool inherit)
    {
        return BaseMember.IsDefined(attributeType, inherit);
    }

    /// <summary>
    /// Creates a wrapper for a <see cref="PropertyInfo"/> or <see cref="FieldInfo"/>.
    /// </summary>
    /// <param name="member"></param>
    /// <returns></returns>
    /// <exception cref="ArgumentException"></exception>
    public static MemberInfo Create(System.Reflection.MemberInfo member)
    {
        // Only PropertyInfo and FieldInfo are supported; methods, events and other member kinds
        // throw.
        if (member is PropertyInfo pi)
        {
            return new Property(pi);
        }

        if (member is FieldInfo fi)
        {
            return new Field(fi);
        }

        throw new ArgumentException("Bad type of member info instance");
    }

    /// <summary>
    /// Gets a list of prepared object-oriented properties of a specific type.
    /// </summary>
    /// <param name="type">Data type for members definition</param>
    /// <param name="needWrite">Only writable properties</param>
    /// <returns>List of members with properties</returns>
    public static IEnumerable<MemberInfo> CollectMembers(Type type, bool needWrite = false)
    {
        // Fields come first, then properties, each in the order reflection returns them.
        List<MemberInfo> members = new List<MemberInfo>();

        // Only public instance and static fields are returned; needWrite leaves out the ones that
        // cannot be set, but keeps readonly instance fields.
        foreach (FieldInfo field in type.GetFields())
        {
            MemberInfo member = Create(field);

            if (needWrite && !member.CanWrite)
            {
                continue;
            }

            members.Add(member);
        }

        foreach (PropertyInfo property in type.GetProperties())
        {
            // Write-only properties are skipped because GetValue could not be used on them.
            if (!property.CanRead)
            {
                continue;
            }

            // Properties with any setter count as writable, including private setters reflection
            // exposes through CanWrite.
            if (needWrite && !property.CanWrite)
            {
                continue;
            }

            members.Add(Create(property));
        }

        return members;
    }

    #endregion
}
