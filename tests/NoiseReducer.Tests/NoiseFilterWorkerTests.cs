/*
 * Tests NoiseFilterWorker.ReduceNoise on a generated 16-bit stereo WAV: one second of quiet hiss
 * followed by one second of loud tone. Each test gets its own temporary folder and a float copy of
 * the input, so expected output can be computed sample by sample. The Filter helpers run the
 * worker into a new file and read the result back as raw 32-bit floats.
 */
using System;
using System.IO;
using NAudio.Wave;
using Xunit;

namespace NoiseReducer.Tests
{
    public class NoiseFilterWorkerTests : IDisposable
    {
        private const int Rate = 8000;
        private const int Channels = 2;
        private readonly string _dir = Directory.CreateTempSubdirectory("noisereducer-").FullName;
        private readonly string _input;
        private readonly float[] _inputSamples;

        public NoiseFilterWorkerTests()
        {
            // One second of hiss of random sign whose level rises, so each profile length gives its own threshold,
            // then one second of a loud 441 Hz tone, whose samples pass near every level.
            var random = new Random(1);
            var pcm = new short[2 * Rate * Channels];
            for (int i = 0; i < pcm.Length; i++)
            {
                // Integer division by Channels gives the frame index, so both channels of a frame
                // share one time value.
                double t = (double)(i / Channels) / Rate;
                pcm[i] = t < 1
                    ? (short)((random.Next(2) * 2 - 1) * (0.004 + 0.004 * t) * 32768)
                    : (short)(Math.Sin(2 * Math.PI * 441 * t) * 0.5 * 32768);
            }

            _input = Path.Combine(_dir, "input.wav");
            using (var writer = new WaveFileWriter(_input, new WaveFormat(Rate, 16, Channels)))
                writer.WriteSamples(pcm, 0, pcm.Length);
            // This is the float scaling the tests expect the worker to apply to the 16-bit input.
            _inputSamples = Array.ConvertAll(pcm, s => s / 32768f);
        }

        public void Dispose() => Directory.Delete(_dir, true);

        private float[] Filter(float profileSeconds, float reductionDb, out WaveFormat format)
        {
            // A new name on each call lets one test run the worker several times without
            // overwriting earlier results.
            var output = Path.Combine(_dir, Guid.NewGuid() + ".wav");
            NoiseFilterWorker.ReduceNoise(_input, output, profileSeconds, reductionDb);
            using var reader = new WaveFileReader(output);
            format = reader.WaveFormat;
            var bytes = new byte[reader.Length];
            reader.ReadExactly(bytes);
            // Reading the data bytes as 32-bit floats works only because the output is IEEE float,
            // which the first test checks.
            var samples = new float[bytes.Length / 4];
            Buffer.BlockCopy(bytes, 0, samples, 0, bytes.Length);
            return samples;
        }

        private float[] Filter(float profileSeconds, float reductionDb) => Filter(profileSeconds, reductionDb, out _);

        [Fact]
        public void ReduceNoise_ScalesSamplesBelowProfileThresholdAndWritesFloatWav()
        {
            var output = Filter(1f, 12f, out var format);

            Assert.Equal(WaveFormatEncoding.IeeeFloat, format.Encoding);
            Assert.Equal(32, format.BitsPerSample);
            Assert.Equal(Rate, format.SampleRate);
            Assert.Equal(Channels, format.Channels);
            Assert.Equal(_inputSamples.Length, output.Length);

            double sumSquares = 0;
            for (int i = 0; i < Rate * Channels; i++)
                sumSquares += _inputSamples[i] * _inputSamples[i];
            // The profile's RMS is about 0.0061, and 1.5 + 12/60 × 2.5 = 2.0, so the threshold is
            // roughly 0.012, above the hiss peak of 0.008.
            float threshold = (float)(Math.Sqrt(sumSquares / (Rate * Channels)) * (1.5 + 12 / 60.0 * 2.5));
            // -12 dB as a linear gain is about 0.251.
            float factor = (float)Math.Pow(10, -12 / 20.0);

            int scaled = 0;
            for (int i = 0; i < output.Length; i++)
            {
                float x = _inputSamples[i];
                bool quiet = Math.Abs(x) < threshold;
                if (quiet) scaled++;
                Assert.Equal(quiet ? x * factor : x, output[i], 6);
            }
            // Every hiss sample is scaled, and so are tone samples near zero crossings, but the
            // tone's peaks exceed the threshold, so not every sample is scaled.
            Assert.InRange(scaled, Rate * Channels, output.Length - 1);
        }

        [Fact]
        public void ReduceNoise_RejectsBadInput()
        {
            var output = Path.Combine(_dir, "out.wav");
            Assert.Throws<ArgumentNullException>(() => NoiseFilterWorker.ReduceNoise(" ", output, 1f, 12f));
            Assert.Throws<FileNotFoundException>(() =>
                NoiseFilterWorker.ReduceNoise(Path.Combine(_dir, "missing.wav"), output, 1f, 12f));

            var empty = Path.Combine(_dir, "empty.wav");
            // Disposing the writer at once leaves a valid header with no sample data.
            new WaveFileWriter(empty, new WaveFormat(Rate, 16, Channels)).Dispose();
            Assert.Throws<InvalidOperationException>(() => NoiseFilterWorker.ReduceNoise(empty, output, 1f, 12f));
        }

        [Fact]
        public void ReduceNoise_ClampsReductionAndProfileLength()
        {
            // Equal outputs for 60 and 90 dB show that the reduction is capped at 60 dB.
            Assert.Equal(Filter(1f, 60f), Filter(1f, 90f));
            // Because the hiss level rises, profiles of 0.1 s and 0.5 s measure different RMS
            // values and so give different thresholds.
            Assert.NotEqual(Filter(0.1f, 12f), Filter(0.5f, 12f));
            // A zero profile length gives the same output as 0.5 s.
            Assert.Equal(Filter(0.5f, 12f), Filter(0f, 12f));
        }
    }
}
