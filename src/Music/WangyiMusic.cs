namespace MiviVio.Music
{
    public enum QualityType
    {
        Sq
    }

    public class WangyiMusic
    {
        /// <summary>The album's page link, which the link search reads as a wy album.</summary>
        public string GetAlbumUrl(string albumId, int quality)
        {
            return "http://music.163.com/#/album?id=" + albumId;
        }
    }
}
