// The data that ships with the game (Unity's StreamingAssets folder): src/StreamingAssets is copied into play's output,
// and Seed() puts the shipped files into Application.streamingAssetsPath, where the game reads them through FilePaths.
// Only the shipped LocalFiles are written (FrameText.txt, LocaDatabase.ltu, SoundMaterialCombinations.ltu); the save
// files beside them are never touched. LocaDatabase ships as readable JSON (the MessagePack map that
// LocaDatabase.SetLanguage reads) and is converted here; so is SoundMaterialCombinations (the SoundShit that
// AudioManager reads: its clip names, and its materials by name, which the game's file holds by number).
using System;
using System.IO;
using MessagePack;
using MessagePack.Resolvers;
using UnityEngine;

namespace LuckyTower.Play
{
    /// <summary>
    /// Seed overwrites the three shipped files each time it runs; FrameText is copied byte for
    /// byte, and the two .ltu files are produced from JSON.
    /// </summary>
    public static class ShippedData
    {
        const string c_localFiles = "SaveFiles/LocalFiles";
        /// <summary>
        /// With these options enums are read as their names, matching the shipped JSON that spells
        /// the materials out; other types use the standard resolver.
        /// </summary>
        static readonly MessagePackSerializerOptions s_materialsByName = MessagePackSerializerOptions.Standard.WithResolver(
            CompositeResolver.Create(DynamicEnumAsStringResolver.Instance, StandardResolver.Instance));

        /// <summary>The shipped StreamingAssets folder beside the running program.</summary>
        public static string Source => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");

        /// <summary>Copies the shipped files into Application.streamingAssetsPath. Call before anything touches FilePaths
        /// (it fixes its paths on first use).</summary>
        public static void Seed()
        {
            string from = Path.Combine(Source, c_localFiles);
            string to = Path.Combine(Application.streamingAssetsPath, c_localFiles);
            // Missing shipped data fails before the destination folder is created or any file is
            // written.
            if (!Directory.Exists(from)) throw new DirectoryNotFoundException("Shipped data not found: " + from);
            Directory.CreateDirectory(to);

            // Overwrite is on, so a copy from an earlier run is replaced.
            File.Copy(Path.Combine(from, "FrameText.txt"), Path.Combine(to, "FrameText.txt"), true);

            string json = File.ReadAllText(Path.Combine(from, "LocaDatabase.json"));
            // Converted without a typed model: the JSON's structure becomes the MessagePack map as
            // it stands, so its keys must already be the ones SetLanguage reads.
            File.WriteAllBytes(Path.Combine(to, "LocaDatabase.ltu"), MessagePackSerializer.ConvertFromJson(json));

            byte[] sounds = MessagePackSerializer.ConvertFromJson(File.ReadAllText(Path.Combine(from, "SoundMaterialCombinations.json")));
            // Unlike LocaDatabase, this file is rebuilt from a typed SoundShit, so what lands on
            // disk is whatever FileReadWrite writes for that object, not the JSON's layout.
            FileReadWrite.WriteBinaryFile(MessagePackSerializer.Deserialize<SoundShit>(sounds, s_materialsByName), Path.Combine(to, "SoundMaterialCombinations.ltu"));
        }
    }
}
