// Stands in for the outside firmware image writer: sends an image file to a device in update
// mode (protocol: DESIGN.md).
using System;
using System.IO;
using RALMEDEX.DASLib.Communication;

namespace FirmwareUtilities.SLICE.FirmwareImageReaderWriter
{
    public static class FirmwareUpdate
    {
        private const int ChunkSize = 4096;

        /// <summary>
        /// Writes the file in 4 KiB chunks, reporting 0..100 through progress, then commits it
        /// with the sum of its bytes.
        /// </summary>
        public static void UpdateFirmware(ICommunication com, string file, Action<string> message, Action<int> progress)
        {
            EthernetSlice device = (EthernetSlice)com;
            byte[] image = File.ReadAllBytes(file);
            uint sum = 0;
            message("Writing firmware");
            progress(0);
            for (int offset = 0; offset < image.Length; offset += ChunkSize)
            {
                byte[] chunk = new byte[Math.Min(ChunkSize, image.Length - offset)];
                Array.Copy(image, offset, chunk, 0, chunk.Length);
                device.Request("WRITE " + chunk.Length, chunk);
                foreach (byte b in chunk)
                    sum += b;
                progress((int)(100L * (offset + chunk.Length) / image.Length));
            }
            message("Committing firmware");
            device.Request("COMMIT " + sum);
        }
    }
}
