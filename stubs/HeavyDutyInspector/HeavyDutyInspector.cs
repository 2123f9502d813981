// Stand-in for the HeavyDutyInspector editor attributes: plain, the attributes only mark fields.
using System;
using UnityEngine;

namespace HeavyDutyInspector
{
    public enum CommentType
    {
        None
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class CommentAttribute : PropertyAttribute
    {
        public CommentAttribute(string comment, CommentType messageType = CommentType.None, int order = 0)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class ReorderableListAttribute : PropertyAttribute
    {
        public ReorderableListAttribute(bool enabled)
        {
        }
    }
}
