/*
 * Acts as a simple downward expander. It measures the RMS of the opening seconds as a noise floor,
 * rereads the whole file and scales down each sample whose magnitude is below a threshold derived
 * from that floor. The result is written as WAV in the reader's format, and louder samples pass
 * unchanged.
 */
using System;
using System.IO;
using NAudio.Wave;

namespace NoiseReducer
{
    public static class NoiseFilterWorker
    {
        public static void ReduceNoise(string inputPath, string outputPath, float profileSeconds, float reductionDb)
        {
            if (string.IsNullOrWhiteSpace(inputPath))
                throw new ArgumentNullException(nameof(inputPath));

            if (!File.Exists(inputPath))
                throw new FileNotFoundException("Input file not found.", inputPath);

            // Ranges are enforced here as well, but a non-positive length becomes 0.5 s rather
            // than the window's 0.1.
            if (profileSeconds <= 0) profileSeconds = 0.5f;
            if (profileSeconds > 10f) profileSeconds = 10f;

            if (reductionDb < 0f) reductionDb = 0f;
            if (reductionDb > 60f) reductionDb = 60f;

            // amplitude factor from dB (e.g. 10 dB ≈ 0.316, 40 dB ≈ 0.01)
            float amplitudeReductionFactor = (float)Math.Pow(10, -reductionDb / 20.0);

            // For threshold multiplier: 0 dB -> lower factor, higher dB -> more conservative.
            // We'll scale based on reductionDb between ~1.5 .. 4.0
            float thresholdMultiplier = 1.5f + (reductionDb / 60f) * 2.5f;

            // With 12 dB, the factor is 10^(-12/20) ≈ 0.251 and the multiplier is 1.5 + 0.2 × 2.5
            // = 2.0, so samples under twice the profile RMS are cut to about a quarter.
            using (var reader = new AudioFileReader(inputPath))
            {
                int sampleRate = reader.WaveFormat.SampleRate;
                int channels = reader.WaveFormat.Channels;

                // --- 1) Estimate noise profile from the first profileSeconds ---

                int profileSamples = (int)(profileSeconds * sampleRate * channels);
                // The count covers interleaved samples of all channels; 1 s of 44.1 kHz stereo is
                // 88,200.
                if (profileSamples < channels)
                    profileSamples = channels; // at least one frame

                float[] profileBuffer = new float[profileSamples];
                // A read can return fewer samples than asked, as with files shorter than the
                // profile, so the RMS divides by samplesRead.
                int samplesRead = reader.Read(profileBuffer, 0, profileSamples);

                if (samplesRead == 0)
                    throw new InvalidOperationException("Could not read any samples from input file.");

                // Compute RMS of the noise profile
                double sumSquares = 0.0;
                for (int i = 0; i < samplesRead; i++)
                {
                    float s = profileBuffer[i];
                    sumSquares += s * s;
                }

                double avgSquare = sumSquares / samplesRead;
                double profileRms = Math.Sqrt(avgSquare);

                // Threshold based on profile RMS
                float threshold = (float)(profileRms * thresholdMultiplier);

                // --- 2) Reset reader and do full noise filter ---

                reader.Position = 0; // reset back to start

                // The rewind just above lets the output include the profile section. The writer is
                // disposed before the reader, which completes the WAV header.
                using var writer = new WaveFileWriter(outputPath, reader.WaveFormat);
                int bufferSize = 4096 * channels;
                float[] buffer = new float[bufferSize];

                int read;
                while ((read = reader.Read(buffer, 0, buffer.Length)) > 0)
                {
                    for (int i = 0; i < read; i++)
                    {
                        float sample = buffer[i];
                        // The test runs per sample, not per frame, so the channels of one frame
                        // can be treated differently.
                        if (Math.Abs(sample) < threshold)
                        {
                            buffer[i] = sample * amplitudeReductionFactor;
                        }
                        else
                        {
                            buffer[i] = sample;
                        }
                    }

                    writer.WriteSamples(buffer, 0, read);
                }
            }
        }
    }
}
