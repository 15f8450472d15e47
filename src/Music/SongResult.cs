namespace MiviVio.Music
{
    /// <summary>One song as the music server returns it in JSON; every link may be empty.</summary>
    public class SongResult
    {
        public string SongId { get; set; }
        public string SongName { get; set; }
        public string Artist { get; set; }
        public string Album { get; set; }
        public string AlbumId { get; set; }
        public string AlbumArtist { get; set; }
        public string SubTitle { get; set; }
        public string BitRate { get; set; }
        public string MvUrl { get; set; }
        public string VideoUrl { get; set; }
        public string Year { get; set; }
        public string Size { get; set; }
        public string TrackNum { get; set; }
        /// <summary>The source code of the result, e.g. wy, qq, fs, bdy, xly, yyt, echo.</summary>
        public string Type { get; set; }
        public string FlacUrl { get; set; }
        public string AacUrl { get; set; }
        public string SqUrl { get; set; }
        public string HqUrl { get; set; }
        public string LqUrl { get; set; }
        public string PicUrl { get; set; }
        public string LrcUrl { get; set; }
        /// <summary>The backup link, used for copying and for retrying a failed download.</summary>
        public string CopyUrl { get; set; }
        public string CollectName { get; set; }
        public string Disc { get; set; }
        public string Company { get; set; }
        public string Language { get; set; }
        public string Length { get; set; }
    }
}
