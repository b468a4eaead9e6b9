/*
 * Gives each new entity a ContainerModule whose content array has SlotCount empty slots, and lists
 * the container-open action for the editor.
 */
using System.Collections.Generic;
using UdpKit;

namespace ylands
{
	[EditorDisplayName ("Container")]
	public class ContainerFacet : EntityPrototypeFacet
	{
		public int SlotCount;
		public TagSet Tags;

		/// <summary>
		/// One reserved property, the same count as ContainerModule.Properties._COUNT.
		/// </summary>
		public override int ReservedPropertyCount { get{ return 1; } }

		public override void SetupInstance (Entity newObject)
		{
			var container = new ContainerModule () {
				Content = new ItemArrayWrapper(new Item[SlotCount]),
			};
			newObject.AddModule (container);
		}

		public override IEnumerable<YAction> ActionsListenedInEditor ()
		{
			yield return SingletonEntityActionBase<ActContainerOpen>.Instance;
		}

	}
}
