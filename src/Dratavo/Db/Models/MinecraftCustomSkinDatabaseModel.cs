namespace Dratavo.Db.Models {
    /// <summary>
    /// Row of minecraft_custom_skins: one skin of one owner (Uuid); Data holds the image bytes,
    /// AddedAt the time the app gave, Variant "SLIM" or "CLASSIC".
    /// </summary>
    public class MinecraftCustomSkinDatabaseModel {
        public string Id { get; set; }

        public string Uuid { get; set; }

        public byte[] Data { get; set; }

        public string Name { get; set; }

        public string Url { get; set; }

        public long AddedAt { get; set; }

        public string Variant { get; set; }
    }
}
