using System.Collections.Generic;
using System.Linq;
using Zenlelio.Micro.SuiteInstaller.Base.Metadata;
using Zenlelio.Micro.SuiteInstaller.Base.Metadata.V2;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;

namespace Zenlelio.Micro.SuiteInstaller.Core.DecisionPoints;

/// <summary>
/// Implements link behavior for decision points in composite metadata.
/// </summary>
public class DecisionPointCollection : IDecisionPoint
{
    /// <summary>
    /// All or-added points end up in the first Or child here, which AddOrDecisionPoint creates on
    /// first use and appends at the end.
    /// </summary>
    private readonly IList<IDecisionPoint> children = [];
    private readonly LinkType linkType;

    /// <summary>
    /// Initializes a new instance of the <see cref="DecisionPointCollection"/> class.
    /// </summary>
    /// <param name="linkType">The link type.</param>
    public DecisionPointCollection(LinkType linkType)
    {
        this.linkType = linkType;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DecisionPointCollection"/> class.
    /// </summary>
    public DecisionPointCollection(DecisionPointCollectionMetadata md)
    {
        linkType = md.LinkType;
        foreach (var child in md.Children)
        {
            var childPoint = DecisionPointFactory.GetDecisionPointFromMetadata(child);
            children.Add(childPoint);
        }
    }



    /// <inheritdoc/>
    public bool IsValid => children.All(c => c.IsValid);



    /// <inheritdoc/>
    public bool IsTrue()
    {
        // An invalid child makes the whole collection false, whatever the link type; an empty
        // collection counts as valid.
        if (!IsValid)
        {
            return false;
        }

        // And stops at the first false child; an empty And collection is true.
        if (linkType == LinkType.And)
        {
            foreach (var decisionPoint in children)
            {
                if (!decisionPoint.IsTrue())
                {
                    return false;
                }
            }

            return true;
        }

        // Or stops at the first true child; an empty Or collection is false.
        if (linkType == LinkType.Or)
        {
            foreach (var decisionPoint in children)
            {
                if (decisionPoint.IsTrue())
                {
                    return true;
                }
            }

            return false;
        }

        // Any other link type is evaluated like Or.
        foreach (var decisionPoint in children)
        {
            if (decisionPoint.IsTrue())
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Add next decisionPoint to the chain with and-link.
    /// </summary>
    /// <param name="decisionPoint">The decisionPoint</param>
    public void AddAndDecisionPoint(IDecisionPoint decisionPoint)
    {
        children.Add(decisionPoint);
    }

    /// <summary>
    /// Add next decisionPoint to the chain with or-link.
    /// </summary>
    /// <param name="decisionPoint">The decisionPoint</param>
    public void AddOrDecisionPoint(IDecisionPoint decisionPoint)
    {
        // On an And collection, AddAnd(A), AddOr(B), AddOr(C) gives A and (B or C), since B and C
        // share one Or group.
        var orDecisionPointCollection = children.OfType<DecisionPointCollection>().FirstOrDefault(c => c.linkType == LinkType.Or);
        if (orDecisionPointCollection == null)
        {
            orDecisionPointCollection = new DecisionPointCollection(LinkType.Or);
            children.Add(orDecisionPointCollection);
        }

        orDecisionPointCollection.children.Add(decisionPoint);
    }
}
