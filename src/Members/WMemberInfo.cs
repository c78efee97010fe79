/*
 * Exposes the stored reflection member cast back to its concrete type, letting Field and Property
 * use FieldInfo or PropertyInfo directly.
 */
using System.Reflection;

namespace Cyvatra.Libraries.CSharp.Tools.Members;

internal abstract class WMemberInfo<TMemberType> : MemberInfo
    where TMemberType : System.Reflection.MemberInfo
{
    protected TMemberType Member
    {
        get { return (TMemberType)BaseMember; }
    }

    /// <inheritdoc />
    protected WMemberInfo(TMemberType member)
        : base(member)
    {
        return;
    }
}
