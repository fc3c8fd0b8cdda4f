/*
 * Threshold checks that flag single vital signs as abnormal; AnyAbnormal combines them and returns
 * true as soon as any one check does.
 */
namespace ValmeRex.Services;

/// <summary>
/// Abnormal-vital-sign thresholds. A value of 0 or less means
/// "not recorded" and is never flagged abnormal.
/// </summary>
public static class VitalSignLimits
{
    /// <summary>
    /// &amp;&amp; binds tighter than ||, so each reading is checked on its own: 150 over 0 is
    /// abnormal from systolic alone.
    /// </summary>
    public static bool IsBloodPressureAbnormal(double systolic, double diastolic) =>
        systolic > 0 && systolic >= 140 || diastolic > 0 && diastolic >= 90;

    /// <summary>Stage 2 hypertension.</summary>
    public static bool IsBloodPressureSevere(double systolic, double diastolic) =>
        systolic >= 160 || diastolic >= 100;

    public static bool IsHeartRateAbnormal(double heartRate) =>
        heartRate > 0 && (heartRate < 60 || heartRate > 100);

    /// <summary>
    /// The bounds themselves count as normal: 36.0 and 37.5 pass, while 35.9 and 37.6 are flagged.
    /// </summary>
    public static bool IsTemperatureAbnormal(double temperature) =>
        temperature > 0 && (temperature < 36.0 || temperature > 37.5);

    public static bool IsRespiratoryRateAbnormal(double respiratoryRate) =>
        respiratoryRate > 0 && (respiratoryRate < 12 || respiratoryRate > 20);

    /// <summary>
    /// Only low saturation is flagged: any positive value of 95 or more passes, and 94 is abnormal.
    /// </summary>
    public static bool IsSpO2Abnormal(double spO2) =>
        spO2 > 0 && spO2 < 95;

    public static bool AnyAbnormal(
        double systolic,
        double diastolic,
        double heartRate,
        double temperature,
        double respiratoryRate,
        double spO2) =>
        IsBloodPressureAbnormal(systolic, diastolic) ||
        IsHeartRateAbnormal(heartRate) ||
        IsTemperatureAbnormal(temperature) ||
        IsRespiratoryRateAbnormal(respiratoryRate) ||
        IsSpO2Abnormal(spO2);
}
