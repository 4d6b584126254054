/*
 * Mutable tree node for the local status view. A node's effective status is the more severe of its
 * own status and, for parents, its children's summary, ranked by the StatusType numeric values.
 * Creating a node with a parent links it into that parent's Children, and CollectChildrenStatus
 * recomputes a node's summary and then walks up to the root.
 */
using System.Collections.Generic;

namespace Alrenex.Talvivex.Common.Status;

public class StatusNode
{

    public StatusNode()
    {
    }

    public StatusNode(StatusNode parentNode, int id, string name, bool isParent)
    {
        Id = id;
        ParentNode = parentNode;
        Name = name;
        InnerStatus = StatusType.Unknown;
        ChildrenStatus = StatusType.Unknown;
        IsParent = isParent;
        Children = new List<StatusNode>();
        
        if(parentNode != null)
            parentNode.Children.Add(this);
    }
    
    public int Id { get; set; }
    
    public string Name { get; set; }
    
    /// <summary>
    /// Node has children? If set to false, InnerStatus is the real status, otherwise it's the status of children.
    /// </summary>
    public bool IsParent { get; set; }
    
    public StatusType Status
    {
        get
        {
            if (IsParent)
            {
                // Example: InnerStatus Ok (0) with ChildrenStatus Warning (2) gives Warning; on a
                // tie ChildrenStatus is returned, which is the same value.
                if (InnerStatus > ChildrenStatus)
                    return InnerStatus;
                return ChildrenStatus;
            }
            return InnerStatus;
        }
    }

    public StatusNode ParentNode { get; set; }
    public StatusType InnerStatus { get; set; }

    public StatusType ChildrenStatus { get; set; }
    
    public List<StatusNode> Children { get; set; }
    
    public void CollectChildrenStatus()
    {
        // With no children the result stays Ok. Unknown (1) outranks Ok, so a single child still
        // at Unknown makes the summary Unknown.
        StatusType combinedStatus = StatusType.Ok;
        foreach (var child in Children)
        {
            if (child.Status > combinedStatus)
                combinedStatus = child.Status;
        }

        ChildrenStatus = combinedStatus;

        if(ParentNode != null)
			ParentNode.CollectChildrenStatus();
    }

    public enum StatusType
    {
        Ok = 0,
        Unknown = 1,
        Warning = 2,
        Error = 3,
    }    
}
