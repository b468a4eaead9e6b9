/*
 * Contract for a data definition: ID, names, definition type, provider link, disabled flag and two
 * lifecycle hooks.
 */
namespace ylands
{
	public interface IDataDefinition
	{
		AssetID GetID();

		string GetName();

		string GetNameTr();

		DataDefinitionType GetDefinitionType();

		void SetID(AssetID id);

		void SetDB(IDataDefinitionProvider db);

		void OnAfterRegister();

		void OnBeginPlay();

		bool GetDisabled();
	}
}
