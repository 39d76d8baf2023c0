/*
 * Holds an encoded PNG caption together with its integer position and size.
 */
namespace ValteVik.Windows.Export;

public sealed record VideoCaptionImage(byte[] Png, int X, int Y, int Width, int Height);
