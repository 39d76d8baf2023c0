/*
 * Runs a packaged ONNX person segmentation model on a 192 by 192 BGRA image and turns its output
 * into a BGRA alpha mask. The constructor loads the model from an embedded resource and accepts it
 * only with exactly one float input shaped 1x3x192x192 and one float output shaped 1x2x192x192.
 * Predict converts pixels into the reused _rgb buffer, runs the session and fills the reused _mask
 * array, which it returns, so each call overwrites the array handed out by the previous one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.ML.OnnxRuntime;
using Microsoft.ML.OnnxRuntime.Tensors;

namespace ValteVik.Windows.VideoCompositing;

internal sealed class CameraPersonSegmenter : IDisposable
{
    public CameraPersonSegmenter()
    {
        using var stream = typeof(CameraPersonSegmenter).Assembly
            .GetManifestResourceStream("ValteVik.Models.PPHumanSeg.onnx") ??
            throw new InvalidDataException("The packaged person segmentation model is missing.");
        using var memory = new MemoryStream();
        stream.CopyTo(memory);
        using var options = new SessionOptions { IntraOpNumThreads = 2, InterOpNumThreads = 1 };
        var session = new InferenceSession(memory.ToArray(), options);
        try
        {
            var input = session.InputMetadata.Single();
            var output = session.OutputMetadata.Single();
            if (input.Value.ElementType != typeof(float) ||
                !input.Value.Dimensions.SequenceEqual([1, 3, InputSize, InputSize]) ||
                output.Value.ElementType != typeof(float) ||
                !output.Value.Dimensions.SequenceEqual([1, 2, InputSize, InputSize]))
            {
                throw new InvalidDataException(
                    "The person segmentation model has unsupported tensor dimensions.");
            }
            _input = input.Key;
            _outputs = [output.Key];
            _session = session;
        }
        catch
        {
            session.Dispose();
            throw;
        }
    }

    public byte[] Predict(ReadOnlySpan<byte> bgra, double strength)
    {
        if (bgra.Length != InputSize * InputSize * 4 || !double.IsFinite(strength) || strength is < 0 or > 1)
            throw new ArgumentException(
                "Person segmentation requires a 192 by 192 BGRA frame and a valid mask strength.");
        const float scale = 1F / 127.5F;
        for (var i = 0; i < PixelCount; i++)
        {
            var j = i * 4;
            // Pixels go into planar R, G, B channels in that order, mapped from 0..255 to -1..1,
            // so 0 becomes -1 and 255 becomes 1.
            _rgb[i] = bgra[j + 2] * scale - 1F;
            _rgb[PixelCount + i] = bgra[j + 1] * scale - 1F;
            _rgb[PixelCount * 2 + i] = bgra[j] * scale - 1F;
        }
        using var tensor = OrtValue.CreateTensorValueFromMemory(_rgb, [1, 3, InputSize, InputSize]);
        using var runOptions = new RunOptions();
        using var outputs = _session.Run(runOptions,
            new Dictionary<string, OrtValue> { [_input] = tensor },
            _outputs);
        var result = outputs.Single().GetTensorDataAsSpan<float>();
        // The slice skips the first PixelCount values and keeps the second output channel, which
        // is read as person confidence.
        var confidence = result[PixelCount..];
        for (var i = 0; i < PixelCount; i++)
        {
            if (!float.IsFinite(confidence[i])) throw new
                InvalidDataException("The person segmentation model produced an invalid confidence mask.");
            // Strength blends between fully opaque and the confidence: with strength 0.5 and
            // confidence 0.2, alpha is 0.5 + 0.1 = 0.6, written as 153; strength 0 leaves every
            // pixel at 255.
            var alpha = 1d - strength + strength * Math.Clamp(confidence[i], 0F, 1F);
            // All four bytes get the same value, so the premultiplied mask stays valid because
            // color never exceeds alpha.
            _mask.AsSpan(i * 4, 4).Fill((byte)Math.Round(255d * alpha));
        }
        return _mask;
    }

    internal const int InputSize = 192;
    private const int PixelCount = InputSize * InputSize;
    private readonly InferenceSession _session;
    private readonly string _input;
    private readonly string[] _outputs;
    private readonly float[] _rgb = new float[PixelCount * 3];
    private readonly byte[] _mask = new byte[PixelCount * 4];

    public void Dispose() => _session.Dispose();
}
