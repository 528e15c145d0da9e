/*
 * Marks a node as branch or leaf; Branch is the default zero value.
 */
namespace Zenlelio.Micro.SuiteInstaller.Base.Metadata.V2;
public enum NodeType
{
    Branch,
    Leaf
}
