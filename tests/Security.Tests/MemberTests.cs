/*
 * Tests the library's MemberInfo wrappers and MembersCache against Sample, whose members cover an
 * instance field, a static readonly field, a constant, read-write, get-only and set-only
 * properties and a method. The expected lists put fields before properties, each in declaration
 * order, and expect the cache to hand back the same list object for a type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyvatra.Libraries.CSharp.Tools.Members;
using Xunit;

namespace Security.Tests;

public class MemberTests
{
    public class Sample
    {
        public int Count;
        public static readonly int Limit = 2;
        public const int Max = 1;
        public string Name { get; set; }
        public string Label { get; } = "label";
        /// <summary>
        /// Having no getter, this property appears in neither expected list.
        /// </summary>
        public string Hidden { set { } }
        public void Method() { }
    }

    private static string[] Names(IEnumerable<MemberInfo> members) => members.Select(member => member.Name).ToArray();

    [Fact]
    public void Create_FieldAndPropertyWrappersSetAndGetValues()
    {
        Sample sample = new Sample();
        MemberInfo field = MemberInfo.Create(typeof(Sample).GetField(nameof(Sample.Count)));
        MemberInfo property = MemberInfo.Create(typeof(Sample).GetProperty(nameof(Sample.Name)));

        field.SetValue(sample, 3);
        property.SetValue(sample, "three");

        Assert.Equal(3, sample.Count);
        Assert.Equal(3, field.GetValue<int>(sample));
        Assert.Equal("three", property.GetValue(sample));
    }

    [Fact]
    public void GetValueOfOtherType_AndCreateOfMethod_Throw()
    {
        MemberInfo field = MemberInfo.Create(typeof(Sample).GetField(nameof(Sample.Count)));

        // Reading the int field as a string throws InvalidCastException, and wrapping a method is
        // rejected with ArgumentException.
        Assert.Throws<InvalidCastException>(() => field.GetValue<string>(new Sample()));
        Assert.Throws<ArgumentException>(() => MemberInfo.Create(typeof(Sample).GetMethod(nameof(Sample.Method))));
    }

    [Fact]
    public void CollectMembers_ListsFieldsThenReadableProperties_NeedWriteLeavesConstantsAndGetOnlyOut()
    {
        Assert.Equal(["Count", "Limit", "Max", "Name", "Label"], Names(MemberInfo.CollectMembers(typeof(Sample))));
        // Asking for writable members drops the static readonly field, the constant and the
        // get-only property.
        Assert.Equal(["Count", "Name"], Names(MemberInfo.CollectMembers(typeof(Sample), true)));
    }

    [Fact]
    public void MembersCache_GivesTheSameListAgainForTheSameType()
    {
        IEnumerable<MemberInfo> members = MembersCache.Members<Sample>();
        IEnumerable<MemberInfo> writable = MembersCache.WritableMembers<Sample>();

        Assert.Equal(["Count", "Limit", "Max", "Name", "Label"], Names(members));
        Assert.Equal(["Count", "Name"], Names(writable));
        // Assert.Same checks reference identity, so the generic and Type overloads must share one
        // cached list per type.
        Assert.Same(members, MembersCache.Members(typeof(Sample)));
        Assert.Same(writable, MembersCache.WritableMembers(typeof(Sample)));
    }
}
