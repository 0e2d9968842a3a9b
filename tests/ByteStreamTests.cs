using rpg;
using Xunit;

namespace Game.Tests
{
	public class ByteStreamTests
	{
		[Fact]
		public void WrittenValuesReadBackInOrder()
		{
			var w = new ByteStreamBuffer(256);
			w.WriteInt(-123456);
			w.WriteFloat(2.5f);
			w.WriteString("level_camp");
			w.WriteBool(true);
			w.WriteIntArray(new[] { 1, 2, 3 });
			var r = new ByteStreamBuffer(w.CloneData());
			Assert.Equal(-123456, r.ReadInt());
			Assert.Equal(2.5f, r.ReadFloat());
			Assert.Equal("level_camp", r.ReadString());
			Assert.True(r.ReadBool());
			Assert.Equal(new[] { 1, 2, 3 }, r.ReadIntArray());
			Assert.True(r.end);
		}
	}
}
