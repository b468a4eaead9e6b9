/*
 * Contract for a source of data definitions: lookups by asset ID, prefab and audio clip set
 * registries, and references still pending a patch, each with its patch entries.
 */
using System.Collections.Generic;

namespace ylands
{
	public interface IDataDefinitionProvider
	{
		object _GetOrPatchLater(DataDefinitionReference data, List<ValueHolder> valueDestination);

		IDataDefinition GetTagInfo(AssetID id);

		IDataDefinition GetSC(AssetID id);

		PrefabRegistry PrefabDb { get; }

		AudioClipSetRegistry AudioClipSetDb { get; }

		IEnumerable<KeyValuePair<DataDefinitionReference, List<PatchEntry>>> PendingPatchReferences { get; }
	}
}
