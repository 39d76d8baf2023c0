namespace SOLVARIO.Common.FileSystem.Data
{
    public enum ArrowStyle
    {
        /// <summary>
        /// None and ArrowStyle1 both have value 0, so an unset style reads as the plain line style.
        /// </summary>
        None = 0,

        /// <summary>
        ///     Линия.
        /// </summary>
        ArrowStyle1 = 0,

        /// <summary>
        ///     Заполненный треугольник.
        /// </summary>
        ArrowStyle2 = 1,

        /// <summary>
        ///     Незаполненый треугольник.
        /// </summary>
        ArrowStyle3 = 2,

        /// <summary>
        ///     Скругленный треугольник.
        /// </summary>
        ArrowStyle4 = 3,

        /// <summary>
        ///     Конус.
        /// </summary>
        ArrowStyle5 = 4,

        /// <summary>
        ///     Непонятный зиг-заг.
        /// </summary>
        ArrowStyle6 = 5,

        /// <summary>
        ///     Желтый зиг-заг.
        /// </summary>
        ArrowStyle7 = 6,

        /// <summary>
        ///     Серый зиг-заг.
        /// </summary>
        ArrowStyle8 = 7,

        /// <summary>
        ///     Незаполненый круг.
        /// </summary>
        ArrowStyle9 = 8
    }
}
