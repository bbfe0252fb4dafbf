using System.IO;
using System.Text;
using AN.Drivers.Variable.Internal.Commands.CommandData;

namespace AN.Drivers.Variable.Internal
{
    /// <summary>
    /// Reads one worklist item from a compact payload (little-endian): int32 id, int32 order,
    /// byte has_msmt, then name, label 1 and label 2, each as one length byte and that many ASCII bytes.
    /// </summary>
    internal static class WorklistItemConverter
    {
        public static (int next, WorklistGetCommandData.WorklistItem item) WorklistItemFromCompactPayload(byte[] payload, int offset)
        {
            using (var reader = new BinaryReader(new MemoryStream(payload, offset, payload.Length - offset)))
            {
                var item = new WorklistGetCommandData.WorklistItem
                {
                    Id = reader.ReadInt32(),
                    Order = reader.ReadInt32(),
                    HasMeasurement = reader.ReadByte()
                };
                item.Name = ReadText(reader);
                item.Label1 = ReadText(reader);
                item.Label2 = ReadText(reader);
                return (offset + (int)reader.BaseStream.Position, item);
            }
        }

        private static string ReadText(BinaryReader reader)
        {
            return Encoding.ASCII.GetString(reader.ReadBytes(reader.ReadByte()));
        }
    }
}
