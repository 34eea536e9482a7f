// Stand-in for Jalterex.Firmware (outside library): loading a firmware container file and checking its kind.
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Jalterex.Firmware.Reader;

namespace Jalterex.Firmware.Reader
{
    // A container file is one ASCII header line "JXFW;<version>;<device id>;<MAIN|BLUENRG>\n" followed by the image bytes.
    public sealed class ContainerHeader
    {
        public const string Magic = "JXFW";
        public const string BlueNrgTarget = "BLUENRG";
        private const int MaxLength = 128;

        private ContainerHeader(int length, string version, string deviceId, string target)
        {
            Length = length;
            Version = version;
            DeviceId = deviceId;
            Target = target;
        }

        public int Length { get; }
        public string Version { get; }
        public string DeviceId { get; }
        public string Target { get; }

        public static ContainerHeader Parse(byte[] file)
        {
            var end = Array.IndexOf(file, (byte)'\n', 0, Math.Min(file.Length, MaxLength));
            var fields = end < 0 ? Array.Empty<string>() : Encoding.ASCII.GetString(file, 0, end).Split(';');
            if (fields.Length != 4 || fields[0] != Magic || !Regex.IsMatch(fields[1], @"^\d+(\.\d+)*$") || fields[2].Length == 0 ||
                fields[2].Contains(',') || (fields[3] != "MAIN" && fields[3] != BlueNrgTarget) || end + 1 == file.Length)
            {
                throw new InvalidDataException("Not a firmware container.");
            }

            return new ContainerHeader(end + 1, fields[1], fields[2], fields[3]);
        }
    }
}

namespace Jalterex.Firmware
{
    public sealed class FrameContainer
    {
        public FrameContainer(ArraySegment<byte> image, string version, string deviceId)
        {
            Image = image;
            Version = version;
            DeviceId = deviceId;
        }

        // The segment's Array is the whole file, header included.
        public ArraySegment<byte> Image { get; }
        public string Version { get; }
        public string DeviceId { get; }
    }

    public static class ContainerLoader
    {
        public static FrameContainer FromFile(string filePath)
        {
            var file = File.ReadAllBytes(filePath);
            var header = ContainerHeader.Parse(file);
            return new FrameContainer(new ArraySegment<byte>(file, header.Length, file.Length - header.Length), header.Version, header.DeviceId);
        }
    }

    // No XIM packing here: containers are stored plain, so the minified container is the container itself.
    public static class XimMinificator64
    {
        public static FrameContainer ExtractMinifiedContainer(FrameContainer container) => container;
    }

    public static class XimMinificator32
    {
        public static FrameContainer ExtractMinifiedContainer(FrameContainer container) => container;
    }
}

namespace Jalterex.Firmware.BlueNrg
{
    public sealed class BlueNrgValidator
    {
        private readonly byte[] _file;

        public BlueNrgValidator(byte[] file)
        {
            _file = file;
        }

        public bool ValidateFile()
        {
            try
            {
                return ContainerHeader.Parse(_file).Target == ContainerHeader.BlueNrgTarget;
            }
            catch (InvalidDataException)
            {
                return false;
            }
        }

        public FrameContainer ExtractBlueNrgContainer(FrameContainer container)
        {
            if (!ValidateFile())
            {
                throw new InvalidDataException("Not a BlueNRG firmware container.");
            }

            return container;
        }
    }
}
