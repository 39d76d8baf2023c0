namespace SOLVARIO.UI
{
    /// <summary>
    /// 렌더링된 이미지
    /// </summary>
    public class RenderedImage
    {
        /// <summary>
        /// Built for a result saved to a file. Data stays null.
        /// </summary>
        public RenderedImage(string physicalPath, double scale, double quality, int width, int height)
        {
            this.PhysicalPath = physicalPath;
            this.Scale = scale;
            this.Quality = quality;
            this.Width = width;
            this.Height = height;
        }

        /// <summary>
        /// Built for an in-memory result. PhysicalPath stays null.
        /// </summary>
        public RenderedImage(byte[] data, double scale, double quality, int width, int height)
        {
            this.Data = data;
            this.Scale = scale;
            this.Quality = quality;
            this.Width = width;
            this.Height = height;
        }

        /// <summary>
        /// 파일 경로
        /// </summary>
        public string PhysicalPath { get; private set; }

        /// <summary>
        /// byte[]  이미지 데이터
        /// </summary>
        public byte[] Data { get; set; }

        /// <summary>
        /// 이미지의 크기
        /// </summary>
        public double Scale { get; private set; }

        /// <summary>
        /// 이미지의 품질
        /// </summary>
        public double Quality { get; private set; }

        /// <summary>
        /// 이미지의 크기
        /// </summary>
        public int Width { get; private set; }

        /// <summary>
        /// 이미지의 높이
        /// </summary>
        public int Height { get; private set; }
    }
}
