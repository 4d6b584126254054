/*
 * Maps local status nodes to and from the IPC contract type. ToContract copies id, name, computed
 * Status, parent flag and parent id, then recurses into the children to build the whole subtree.
 * FromContract rebuilds only Id and leaves every other field at its default, including a null
 * Children list.
 */
using System.Collections.Generic;

namespace Alrenex.Talvivex.Common.Status;

public class StatusNodeConverter
{
    public static List<IPC.Contracts.StatusNode> ToContract(List<StatusNode> nodes)
    {
        var ipcNodes = new List<IPC.Contracts.StatusNode>();

        // A null list becomes an empty list rather than null.
        if (nodes != null)
        {
            foreach (var node in nodes)
            {
                ipcNodes.Add(ToContract(node));
            }
        }
        
        return ipcNodes;
    }
    
    public static List<StatusNode> FromContract(List<IPC.Contracts.StatusNode> nodes)
    {
        var statusNodes = new List<StatusNode>();

        foreach (var node in nodes)
        {
            statusNodes.Add(FromContract(node));
        }
        
        return statusNodes;
    }
    
    public static StatusNode FromContract(IPC.Contracts.StatusNode node)
    {
        var statusNode = new StatusNode();
        statusNode.Id = node.Id;
        
        return statusNode;
    }

    public static IPC.Contracts.StatusNode ToContract(StatusNode node)
    {
        var ipcNode = new IPC.Contracts.StatusNode();
        ipcNode.Id = node.Id;
        ipcNode.Name = node.Name;

        switch (node.Status) 
        {
            case StatusNode.StatusType.Ok:
                ipcNode.Status = IPC.Contracts.StatusNode.StatusType.Ok;
                break;
            case StatusNode.StatusType.Warning:
                ipcNode.Status = IPC.Contracts.StatusNode.StatusType.Warning;
                break;
            case StatusNode.StatusType.Error:
                ipcNode.Status = IPC.Contracts.StatusNode.StatusType.Error;
                break;
            // Unknown, and any value outside the three named cases, maps to Undefined.
            default:
                ipcNode.Status = IPC.Contracts.StatusNode.StatusType.Undefined;
                break;
        }

        ipcNode.IsParent = node.IsParent;
        // A node without a parent reports ParentId 0.
        ipcNode.ParentId = node.ParentNode != null ? node.ParentNode.Id : 0;
        ipcNode.Children = ToContract(node.Children);
        
        return ipcNode;
    }
}
