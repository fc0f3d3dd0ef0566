/*
 * Writes a Z1Recipe to a temp file, reads it into a fresh instance and compares the fields, then
 * corrupts the file and checks the read fails.
 */
using System.IO;
using Gardavan.Data;
using Xunit;

namespace Gardavan.Tests
{
    public class RecipeFileTests
    {
        [Fact]
        public void RecipeFileRoundTripsAndABadChecksumIsRefused()
        {
            var file = Path.GetTempFileName();
            new Z1Recipe { CPAPTreatmentPressure = 12.5, RampTime = 20, RampMinPressure = 5, PatientRampTime = 15, PatientRampMinPressure = 6, RampEnabled = false, AllowPatientOverride = true }.WriteRecipeToFile(file);

            var read = new Z1Recipe();
            Assert.True(read.ReadRecipeFromFile(file));
            Assert.Equal(12.5, read.CPAPTreatmentPressure);
            Assert.Equal(20, read.RampTime);
            Assert.Equal(5, read.RampMinPressure);
            Assert.Equal(15, read.PatientRampTime);
            Assert.Equal(6, read.PatientRampMinPressure);
            Assert.False(read.RampEnabled);

            var bytes = File.ReadAllBytes(file);
            // Incrementing the first byte makes the stored checksum no longer match; the refused
            // read leaves the recipe at its defaults.
            bytes[0]++;
            File.WriteAllBytes(file, bytes);
            var refused = new Z1Recipe();
            Assert.False(refused.ReadRecipeFromFile(file));
            Assert.Equal(Z1Recipe.Default_CPAPTreatmentPressure, refused.CPAPTreatmentPressure);
        }
    }
}
