/*
 * Gathers every setup list of one XP into one object: its addresses, boards, channels, bindings,
 * pools and memory items. It moves that object to and from a JSON file with Newtonsoft.Json, using
 * the same property names in both directions, so a file written by CreateJsonFile loads back
 * through GetVxpConfigurationFromJsonFile.
 */
using System.Collections.Generic;
using System.IO;
using ZalleLor.Global;
using Newtonsoft.Json;

namespace ZalleLor.DotNet.XPSetup
{
	public class VxpConfiguration
	{
		public MGAddress Address { get; set; }
		public MGAddress IoServer { get; set; }
		public IEnumerable<RXPItem> RxItems { get; set; }
		public IEnumerable<RXPItem> TxItems { get; set; }
		public IEnumerable<IEC1131MemListItem> RxMemItems { get; set; }
		public IEnumerable<IEC1131MemListItem> TxMemItems { get; set; }
		public IEnumerable<BoardSetting> Boards { get; set; }
		public IEnumerable<PAL1131Binding> Pal1131Bindings { get; set; }
		public IEnumerable<PAL1131SymbolAlias> PAL1131Symbols { get; set; }
		public XProcessorSetting XProcessor { get; set; }
		public IEnumerable<ChannelSetting> Channels { get; set; }
		public IEnumerable<SetupChannelPool> SetupChannelPools { get; set; }
		public List<MulticastGeneral> MulticastTXPriority { get; set; }

		public static VxpConfiguration GetVxpConfigurationFromJsonFile(string path)
			{
			var contents = File.ReadAllText(path);
			return JsonConvert.DeserializeObject<VxpConfiguration>(contents);
			}

		public static void CreateJsonFile(VxpConfiguration config, string path)
			{
			// File.CreateText replaces any existing file at path. The using block disposes the
			// writer, so the indented JSON is flushed before the method returns.
			using (StreamWriter file = File.CreateText(path))
				{
				JsonSerializer serializer = new JsonSerializer();
				serializer.Formatting = Formatting.Indented;
				serializer.Serialize(file, config);
				}
			}
		}
}
