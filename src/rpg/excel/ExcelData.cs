/*
 * An empty data-contract class that declares no members to serialize.
 */
using System.Runtime.Serialization;

namespace rpg.excel
{
	[DataContract]
	public class ExcelData {
	
	}
}
