/*
 * Builds the runtime decision-point tree from metadata. Collection metadata becomes a
 * DecisionPointCollection, whose constructor calls back here for each child, so nesting is
 * resolved recursively. Leaf metadata is dispatched on its Type string, which must equal a class's
 * Name constant.
 */
using System.ComponentModel;
using Zenlelio.Micro.SuiteInstaller.Base.Metadata.V2;
using Zenlelio.Micro.SuiteInstaller.Core.Interface;

namespace Zenlelio.Micro.SuiteInstaller.Core.DecisionPoints;

public static class DecisionPointFactory
{
	public static IDecisionPoint GetDecisionPointFromMetadata(DecisionPointMetadataBase? metadata)
	{
		switch (metadata)
		{
			case DecisionPointCollectionMetadata md:
				return new DecisionPointCollection(md); 
			
			case DecisionPointMetadata dmd:

				switch (dmd.Type)
				{
					case FileDecisionPoint.Name:
						return new FileDecisionPoint(dmd);

					case RegistryDecisionPoint.Name:
						return new RegistryDecisionPoint(dmd);

					case EnvironmentDecisionPoint.Name:
						return new EnvironmentDecisionPoint(dmd);

					case MsiDecisionPoint.Name:
						return new MsiDecisionPoint(dmd);
					
					case DotNet6RuntimeDecisionPoint.Name:
						return new DotNet6RuntimeDecisionPoint(dmd);

					case DotNet7RuntimeDecisionPoint.Name:
						return new DotNet7RuntimeDecisionPoint(dmd);
					
					case DotNet8RuntimeDecisionPoint.Name:
						return new DotNet8RuntimeDecisionPoint(dmd);
					
					case DotNet10RuntimeDecisionPoint.Name:
						return new DotNet10RuntimeDecisionPoint(dmd);
					
					case TrueDecisionPoint.Name:
						return new TrueDecisionPoint();

					case FalseDecisionPoint.Name:
						return new FalseDecisionPoint();

					// An unrecognised Type string does not throw; it yields an
					// InvalidDecisionPoint instead.
					default:
						return new InvalidDecisionPoint();
				}

			// Null metadata, or any other metadata subclass, throws. For null, the message ends
			// without a type name.
			default:
				throw new InvalidEnumArgumentException($"Invalid metadata type {metadata?.GetType()}");
		}
	}
}
