/*
 * Caches reflected member wrappers per type in two dictionaries, one for all members and one for
 * writable ones. Each entry is filled on first request through MemberInfo.CollectMembers, and
 * later requests return that same list. Each lookup holds the lock of its own dictionary, so an
 * entry is built only once.
 */
using System;
using System.Collections.Generic;

namespace Cyvatra.Libraries.CSharp.Tools.Members;

public static class MembersCache
{
    private static Dictionary<Type, IEnumerable<MemberInfo>> members;

    private static Dictionary<Type, IEnumerable<MemberInfo>> writable;

    static MembersCache()
    {
        members = new Dictionary<Type, IEnumerable<MemberInfo>>();
        writable = new Dictionary<Type, IEnumerable<MemberInfo>>();

        return;
    }

    public static IEnumerable<MemberInfo> Members<TDataType>()
    {
        return Members(typeof(TDataType));
    }

    public static IEnumerable<MemberInfo> Members(Type source)
    {
        lock (members)
        {
            Type root = CleanType(source);

            if (!members.ContainsKey(root))
            {
                members[root] = MemberInfo.CollectMembers(root);
            }

            return members[root];
        }
    }

    public static IEnumerable<MemberInfo> WritableMembers<TDataType>()
    {
        return WritableMembers(typeof(TDataType));
    }

    public static IEnumerable<MemberInfo> WritableMembers(Type source)
    {
        lock (writable)
        {
            Type root = CleanType(source);

            if (!writable.ContainsKey(root))
            {
                writable[root] = MemberInfo.CollectMembers(root, true);
            }

            return writable[root];
        }
    }

    /// <summary>
    /// Returns the type unchanged, so each exact type, generic instantiations included, gets its
    /// own cache entry.
    /// </summary>
    public static Type CleanType(Type type)
    {
        return type;
    }
}
