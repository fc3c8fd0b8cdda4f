/*
 * Maps each clinic type to an examination template, which pairs a JSON vital-signs configuration
 * with a JSON list of form sections and their ordered fields. GetDefault first searches the ten
 * hand-written templates. Only when none matches does it build a single-section form of two-line
 * text areas, labelled from a per-type list in its switch. GetAll sends every enum value through
 * GetDefault, so a new ClinicType member needs either a seeded entry or a switch arm, or
 * enumeration throws. Ids and CreatedAt come from fixed values, so two calls for the same type
 * yield templates with equal field values.
 */
namespace ValmeRex.Data.Models;

/// <summary>
/// Built-in examination templates: ten hand-written ones in GetSeededTemplates, and generated ones
/// from GetDefault for the remaining clinic types. The class holds no state, and every method
/// returns newly built objects.
/// </summary>
public static class ExaminationTemplateDefaults
{
    /// <summary>
    /// The expression body builds a new array and new template instances on every call, so a caller
    /// can change what it gets without affecting later calls. GetDefault calls this each time, so
    /// GetAll builds the ten seeded templates once per enum value. The JSON values are raw string
    /// literals that the compiler does not check, and a malformed one only fails when something
    /// parses it. They use the same camelCase keys that GetDefault writes for its generated
    /// templates.
    /// </summary>
    public static ExaminationTemplate[] GetSeededTemplates() => new[]
    {
        // ── 1. General Practice ─────────────────────────────────────────
        new ExaminationTemplate
        {
            // The seeded Ids share one prefix and number the last group by position in this list,
            // using decimal digits from ...000000000001 to ...000000000010. GetDefault builds its
            // generated Ids with the same prefix. Id and CreatedAt are literals rather than
            // Guid.NewGuid() or DateTime.UtcNow, so every call returns equal values. Used as EF
            // Core seed data, they therefore do not show as changed in each new migration.
            // Changing an Id makes it a different key, and anything already stored under the old
            // Id no longer matches it.
            Id = Guid.Parse("10000001-0001-0001-0001-000000000001"),
            CreatedAt = new DateTime(2026, 4, 1, 0, 0, 0, DateTimeKind.Utc),
            Name = "General Practice",
            ClinicType = ClinicType.GeneralPractice,
            DefaultCodingSystem = CodingSystem.ICD10,
            DefaultFollowUpDays = 7,
            VitalSignsConfigJson = """{"showTemperature":true,"showWeight":true,"showRespiratoryRate":true,"showBloodPressure":true,"customVitals":[]}""",
            SectionsJson = """[{"name":"General Examination","displayOrder":1,"columns":2,"fields":[{"name":"GeneralAppearance","label":"General Appearance","fieldType":"Select","options":["Alert & Oriented","Lethargic","Distressed","Pale","Jaundiced"]},{"name":"HeadNeck","label":"Head & Neck","fieldType":"TextArea","lines":2},{"name":"Chest","label":"Chest / Respiratory","fieldType":"TextArea","lines":2},{"name":"Abdomen","label":"Abdomen","fieldType":"TextArea","lines":2},{"name":"Extremities","label":"Extremities","fieldType":"TextArea","lines":2},{"name":"Neurological","label":"Neurological","fieldType":"TextArea","lines":2}]}]"""
        },

        // ── 2. Dental ───────────────────────────────────────────────────
        new ExaminationTemplate
        {
            Id = Guid.Parse("10000001-0001-0001-0001-000000000002"),
            CreatedAt = new DateTime(2026, 4, 1, 0, 0, 0, DateTimeKind.Utc),
            Name = "Dental",
            ClinicType = ClinicType.Dental,
            DefaultCodingSystem = CodingSystem.CDT,
            DefaultFollowUpDays = 180,
            VitalSignsConfigJson = """{"showTemperature":false,"showWeight":false,"showRespiratoryRate":false,"showBloodPressure":true,"customVitals":[]}""",
            SectionsJson = """[{"name":"Oral Examination","displayOrder":1,"columns":2,"fields":[{"name":"OralHygiene","label":"Oral Hygiene","fieldType":"Select","options":["Good","Fair","Poor"]},{"name":"GingivalStatus","label":"Gingival Status","fieldType":"Select","options":["Healthy","Gingivitis","Periodontitis"]},{"name":"Occlusion","label":"Occlusion","fieldType":"Select","options":["Normal","Class I","Class II Div 1","Class II Div 2","Class III"]},{"name":"TMJ","label":"TMJ Assessment","fieldType":"Select","options":["Normal","Click","Crepitus","Limited Opening","Pain"]},{"name":"SoftTissue","label":"Soft Tissue","fieldType":"TextArea","lines":2},{"name":"HardTissue","label":"Hard Tissue Findings","fieldType":"TextArea","lines":2}]},{"name":"Dental Chart","displayOrder":2,"columns":1,"fields":[{"name":"ToothChartNotes","label":"Tooth Chart Notes","fieldType":"TextArea","lines":3,"colSpan":2},{"name":"TreatmentPlan","label":"Treatment Plan","fieldType":"TextArea","lines":3,"colSpan":2}]}]"""
        },

        // ── 3. Ophthalmology ────────────────────────────────────────────
        new ExaminationTemplate
        {
            Id = Guid.Parse("10000001-0001-0001-0001-000000000003"),
            CreatedAt = new DateTime(2026, 4, 1, 0, 0, 0, DateTimeKind.Utc),
            Name = "Ophthalmology",
            ClinicType = ClinicType.Ophthalmology,
            DefaultCodingSystem = CodingSystem.CPT,
            DefaultFollowUpDays = 30,
            VitalSignsConfigJson = """{"showTemperature":false,"showWeight":false,"showRespiratoryRate":false,"showBloodPressure":true,"customVitals":[{"name":"IOP_OD","label":"IOP (OD)","unit":"mmHg","min":0,"max":80},{"name":"IOP_OS","label":"IOP (OS)","unit":"mmHg","min":0,"max":80}]}""",
            SectionsJson = """[{"name":"Visual Acuity","displayOrder":1,"columns":2,"fields":[{"name":"VA_OD_Uncorrected","label":"VA OD Uncorrected","fieldType":"Text","required":true},{"name":"VA_OS_Uncorrected","label":"VA OS Uncorrected","fieldType":"Text","required":true},{"name":"VA_OD_Corrected","label":"VA OD Corrected","fieldType":"Text"},{"name":"VA_OS_Corrected","label":"VA OS Corrected","fieldType":"Text"},{"name":"VA_OU","label":"VA OU (Both Eyes)","fieldType":"Text"}]},{"name":"Refraction","displayOrder":2,"columns":2,"fields":[{"name":"Ref_OD_Sphere","label":"OD Sphere","fieldType":"Number","step":0.25},{"name":"Ref_OD_Cylinder","label":"OD Cylinder","fieldType":"Number","step":0.25},{"name":"Ref_OD_Axis","label":"OD Axis","fieldType":"Number","min":0,"max":180,"step":1},{"name":"Ref_OS_Sphere","label":"OS Sphere","fieldType":"Number","step":0.25},{"name":"Ref_OS_Cylinder","label":"OS Cylinder","fieldType":"Number","step":0.25},{"name":"Ref_OS_Axis","label":"OS Axis","fieldType":"Number","min":0,"max":180,"step":1},{"name":"PupillaryDistance","label":"PD (mm)","fieldType":"Number","min":40,"max":80,"step":0.5}]},{"name":"Anterior Segment","displayOrder":3,"columns":2,"fields":[{"name":"SlitLamp_OD","label":"Slit Lamp OD","fieldType":"TextArea","lines":2},{"name":"SlitLamp_OS","label":"Slit Lamp OS","fieldType":"TextArea","lines":2},{"name":"Cornea_OD","label":"Cornea OD","fieldType":"Text"},{"name":"Cornea_OS","label":"Cornea OS","fieldType":"Text"},{"name":"Lens_OD","label":"Lens OD","fieldType":"Select","options":["Clear","Early Cataract","Moderate Cataract","Dense Cataract","IOL","Aphakic"]},{"name":"Lens_OS","label":"Lens OS","fieldType":"Select","options":["Clear","Early Cataract","Moderate Cataract","Dense Cataract","IOL","Aphakic"]}]},{"name":"Posterior Segment","displayOrder":4,"columns":2,"fields":[{"name":"Fundus_OD","label":"Fundus OD","fieldType":"TextArea","lines":2},{"name":"Fundus_OS","label":"Fundus OS","fieldType":"TextArea","lines":2},{"name":"CupDiscRatio_OD","label":"C/D Ratio OD","fieldType":"Number","min":0,"max":1,"step":0.1},{"name":"CupDiscRatio_OS","label":"C/D Ratio OS","fieldType":"Number","min":0,"max":1,"step":0.1}]}]"""
        },

        // ── 4. Dermatology ──────────────────────────────────────────────
        new ExaminationTemplate
        {
            Id = Guid.Parse("10000001-0001-0001-0001-000000000004"),
            CreatedAt = new DateTime(2026, 4, 1, 0, 0, 0, DateTimeKind.Utc),
            Name = "Dermatology",
            ClinicType = ClinicType.Dermatology,
            DefaultCodingSystem = CodingSystem.ICD10,
            DefaultFollowUpDays = 14,
            VitalSignsConfigJson = """{"showTemperature":false,"showWeight":true,"showRespiratoryRate":false,"showBloodPressure":false,"customVitals":[]}""",
            SectionsJson = """[{"name":"Skin Examination","displayOrder":1,"columns":2,"fields":[{"name":"SkinType","label":"Skin Type (Fitzpatrick)","fieldType":"Select","options":["I - Very Fair","II - Fair","III - Medium","IV - Olive","V - Brown","VI - Dark"]},{"name":"LesionLocation","label":"Lesion Location","fieldType":"Text","required":true},{"name":"LesionSize","label":"Lesion Size (mm)","fieldType":"Text"},{"name":"LesionShape","label":"Lesion Shape","fieldType":"Select","options":["Round","Oval","Irregular","Linear","Annular","Serpiginous"]},{"name":"LesionColor","label":"Lesion Color","fieldType":"Select","options":["Erythematous","Hyperpigmented","Hypopigmented","Violaceous","Brown","Black","White"]},{"name":"LesionBorder","label":"Lesion Border","fieldType":"Select","options":["Well-defined","Ill-defined","Raised","Flat"]},{"name":"LesionDistribution","label":"Distribution","fieldType":"Select","options":["Localized","Generalized","Symmetric","Dermatomal","Sun-exposed","Flexural"]},{"name":"DermoscopyFindings","label":"Dermoscopy Findings","fieldType":"TextArea","lines":3,"colSpan":2}]}]"""
        },

        // ── 5. Orthopedic ───────────────────────────────────────────────
        new ExaminationTemplate
        {
            Id = Guid.Parse("10000001-0001-0001-0001-000000000005"),
            CreatedAt = new DateTime(2026, 4, 1, 0, 0, 0, DateTimeKind.Utc),
            Name = "Orthopedic",
            ClinicType = ClinicType.Orthopedic,
            DefaultCodingSystem = CodingSystem.CPT,
            DefaultFollowUpDays = 14,
            VitalSignsConfigJson = """{"showTemperature":true,"showWeight":true,"showRespiratoryRate":false,"showBloodPressure":true,"customVitals":[{"name":"PainScale","label":"Pain Scale (VAS)","unit":"/10","min":0,"max":10,"step":1}]}""",
            SectionsJson = """[{"name":"Musculoskeletal Exam","displayOrder":1,"columns":2,"fields":[{"name":"AffectedJoint","label":"Affected Joint / Region","fieldType":"Text","required":true},{"name":"Laterality","label":"Laterality","fieldType":"Select","options":["Right","Left","Bilateral"]},{"name":"Swelling","label":"Swelling","fieldType":"Select","options":["None","Mild","Moderate","Severe"]},{"name":"Tenderness","label":"Tenderness","fieldType":"Select","options":["None","Mild","Moderate","Severe"]},{"name":"Deformity","label":"Deformity","fieldType":"Text"},{"name":"GaitAnalysis","label":"Gait Analysis","fieldType":"Select","options":["Normal","Antalgic","Trendelenburg","Steppage","Waddling"]}]},{"name":"Range of Motion","displayOrder":2,"columns":2,"fields":[{"name":"ROM_Flexion","label":"Flexion (°)","fieldType":"Number","min":0,"max":360},{"name":"ROM_Extension","label":"Extension (°)","fieldType":"Number","min":0,"max":360},{"name":"ROM_Abduction","label":"Abduction (°)","fieldType":"Number","min":0,"max":360},{"name":"ROM_Adduction","label":"Adduction (°)","fieldType":"Number","min":0,"max":360},{"name":"ROM_IntRotation","label":"Internal Rotation (°)","fieldType":"Number","min":0,"max":360},{"name":"ROM_ExtRotation","label":"External Rotation (°)","fieldType":"Number","min":0,"max":360}]},{"name":"Muscle Strength","displayOrder":3,"columns":2,"fields":[{"name":"MuscleStrength","label":"Muscle Strength Grade","fieldType":"Select","options":["0 - No contraction","1 - Flicker","2 - Full ROM, gravity eliminated","3 - Full ROM against gravity","4 - Against some resistance","5 - Normal"]},{"name":"SpecialTests","label":"Special Tests","fieldType":"TextArea","lines":3,"colSpan":2}]}]"""
        },

        // ── 6. Pediatric ────────────────────────────────────────────────
        new ExaminationTemplate
        {
            Id = Guid.Parse("10000001-0001-0001-0001-000000000006"),
            CreatedAt = new DateTime(2026, 4, 1, 0, 0, 0, DateTimeKind.Utc),
            Name = "Pediatric",
            ClinicType = ClinicType.Pediatric,
            DefaultCodingSystem = CodingSystem.ICD10,
            DefaultFollowUpDays = 30,
            VitalSignsConfigJson = """{"showTemperature":true,"showWeight":true,"showRespiratoryRate":true,"showBloodPressure":true,"customVitals":[{"name":"Height","label":"Height","unit":"cm","min":20,"max":200,"step":0.5},{"name":"HeadCircumference","label":"Head Circumference","unit":"cm","min":20,"max":60,"step":0.1}]}""",
            SectionsJson = """[{"name":"Growth Assessment","displayOrder":1,"columns":2,"fields":[{"name":"WeightPercentile","label":"Weight Percentile","fieldType":"Text"},{"name":"HeightPercentile","label":"Height Percentile","fieldType":"Text"},{"name":"BMIPercentile","label":"BMI Percentile","fieldType":"Text"},{"name":"GrowthPattern","label":"Growth Pattern","fieldType":"Select","options":["Normal","Failure to Thrive","Obesity","Short Stature","Tall Stature"]}]},{"name":"Developmental Assessment","displayOrder":2,"columns":2,"fields":[{"name":"GrossMotor","label":"Gross Motor","fieldType":"Select","options":["Age-appropriate","Delayed","Advanced"]},{"name":"FineMotor","label":"Fine Motor","fieldType":"Select","options":["Age-appropriate","Delayed","Advanced"]},{"name":"Language","label":"Language","fieldType":"Select","options":["Age-appropriate","Delayed","Advanced"]},{"name":"Social","label":"Social Skills","fieldType":"Select","options":["Age-appropriate","Delayed","Advanced"]},{"name":"DevNotes","label":"Developmental Notes","fieldType":"TextArea","lines":2,"colSpan":2}]},{"name":"Feeding & Nutrition","displayOrder":3,"columns":2,"fields":[{"name":"FeedingType","label":"Feeding","fieldType":"Select","options":["Breastfeeding","Formula","Mixed","Solid Foods","Regular Diet"]},{"name":"NutritionNotes","label":"Nutrition Notes","fieldType":"TextArea","lines":2}]}]"""
        },

        // ── 7. Obstetrics & Gynecology ───────────────────────────────────
        new ExaminationTemplate
        {
            Id = Guid.Parse("10000001-0001-0001-0001-000000000007"),
            CreatedAt = new DateTime(2026, 4, 1, 0, 0, 0, DateTimeKind.Utc),
            Name = "Obstetrics & Gynecology",
            ClinicType = ClinicType.ObGyn,
            DefaultCodingSystem = CodingSystem.ICD10,
            DefaultFollowUpDays = 28,
            VitalSignsConfigJson = """{"showTemperature":true,"showWeight":true,"showRespiratoryRate":false,"showBloodPressure":true,"customVitals":[{"name":"FundalHeight","label":"Fundal Height","unit":"cm","min":0,"max":50},{"name":"FetalHeartRate","label":"Fetal Heart Rate","unit":"bpm","min":60,"max":220}]}""",
            SectionsJson = """[{"name":"Obstetric History","displayOrder":1,"columns":2,"fields":[{"name":"Gravida","label":"Gravida","fieldType":"Number","min":0,"max":20},{"name":"Para","label":"Para","fieldType":"Number","min":0,"max":20},{"name":"Abortus","label":"Abortus","fieldType":"Number","min":0,"max":20},{"name":"LivingChildren","label":"Living Children","fieldType":"Number","min":0,"max":20},{"name":"LMP","label":"Last Menstrual Period","fieldType":"Date","required":true},{"name":"EDD","label":"Expected Delivery Date","fieldType":"Date"},{"name":"GestationalAge","label":"Gestational Age (weeks)","fieldType":"Number","min":0,"max":45}]},{"name":"Current Pregnancy","displayOrder":2,"columns":2,"fields":[{"name":"Presentation","label":"Presentation","fieldType":"Select","options":["Cephalic","Breech","Transverse","Oblique","Not Applicable"]},{"name":"Edema","label":"Edema","fieldType":"Select","options":["None","+","++","+++"]},{"name":"Proteinuria","label":"Proteinuria","fieldType":"Select","options":["Negative","Trace","+","++","+++"]},{"name":"FetalMovement","label":"Fetal Movement","fieldType":"Select","options":["Active","Decreased","Absent","Not Applicable"]},{"name":"UltrasoundFindings","label":"Ultrasound Findings","fieldType":"TextArea","lines":3,"colSpan":2}]},{"name":"Gynecological","displayOrder":3,"columns":2,"fields":[{"name":"MenstrualPattern","label":"Menstrual Pattern","fieldType":"Select","options":["Regular","Irregular","Amenorrhea","Menorrhagia","Oligomenorrhea"]},{"name":"CycleLength","label":"Cycle Length (days)","fieldType":"Number","min":20,"max":45},{"name":"PapSmear","label":"Last Pap Smear","fieldType":"Date"},{"name":"PapSmearResult","label":"Pap Smear Result","fieldType":"Select","options":["Normal","ASCUS","LSIL","HSIL","Not Done"]},{"name":"GynNotes","label":"Additional Notes","fieldType":"TextArea","lines":2,"colSpan":2}]}]"""
        },

        // ── 8. Cardiology ───────────────────────────────────────────────
        new ExaminationTemplate
        {
            Id = Guid.Parse("10000001-0001-0001-0001-000000000008"),
            CreatedAt = new DateTime(2026, 4, 1, 0, 0, 0, DateTimeKind.Utc),
            Name = "Cardiology",
            ClinicType = ClinicType.Cardiology,
            DefaultCodingSystem = CodingSystem.CPT,
            DefaultFollowUpDays = 30,
            VitalSignsConfigJson = """{"showTemperature":true,"showWeight":true,"showRespiratoryRate":true,"showBloodPressure":true,"customVitals":[{"name":"HeartRate","label":"Heart Rate","unit":"bpm","min":20,"max":300},{"name":"SpO2","label":"SpO2","unit":"%","min":50,"max":100}]}""",
            SectionsJson = """[{"name":"Cardiac Examination","displayOrder":1,"columns":2,"fields":[{"name":"HeartSounds","label":"Heart Sounds","fieldType":"Select","options":["S1 S2 Normal","S3 Gallop","S4 Gallop","Murmur Present","Irregular"]},{"name":"MurmurGrade","label":"Murmur Grade","fieldType":"Select","options":["None","I/VI","II/VI","III/VI","IV/VI","V/VI","VI/VI"]},{"name":"MurmurLocation","label":"Murmur Location","fieldType":"Select","options":["Aortic","Pulmonic","Tricuspid","Mitral","Erb's Point"]},{"name":"JVP","label":"Jugular Venous Pressure","fieldType":"Select","options":["Normal","Elevated"]},{"name":"PeripheralPulses","label":"Peripheral Pulses","fieldType":"Select","options":["Normal","Weak","Bounding","Absent"]},{"name":"Edema","label":"Peripheral Edema","fieldType":"Select","options":["None","Trace","1+","2+","3+","4+"]}]},{"name":"ECG Findings","displayOrder":2,"columns":2,"fields":[{"name":"ECGRhythm","label":"Rhythm","fieldType":"Select","options":["Normal Sinus","Atrial Fibrillation","Atrial Flutter","SVT","Ventricular Tachycardia","Heart Block"]},{"name":"ECGRate","label":"Rate (bpm)","fieldType":"Number","min":20,"max":300},{"name":"ECGAxis","label":"Axis","fieldType":"Select","options":["Normal","Left Axis Deviation","Right Axis Deviation","Extreme Axis"]},{"name":"ECGFindings","label":"Other ECG Findings","fieldType":"TextArea","lines":2,"colSpan":2}]},{"name":"Echocardiography","displayOrder":3,"columns":2,"fields":[{"name":"EjectionFraction","label":"EF (%)","fieldType":"Number","min":5,"max":80,"step":1},{"name":"LVFunction","label":"LV Function","fieldType":"Select","options":["Normal","Mild Dysfunction","Moderate Dysfunction","Severe Dysfunction"]},{"name":"ValveFindings","label":"Valve Findings","fieldType":"TextArea","lines":2,"colSpan":2},{"name":"EchoNotes","label":"Additional Echo Notes","fieldType":"TextArea","lines":2,"colSpan":2}]}]"""
        },

        // ── 9. Psychiatry ───────────────────────────────────────────────
        new ExaminationTemplate
        {
            Id = Guid.Parse("10000001-0001-0001-0001-000000000009"),
            CreatedAt = new DateTime(2026, 4, 1, 0, 0, 0, DateTimeKind.Utc),
            Name = "Psychiatry",
            ClinicType = ClinicType.Psychiatry,
            DefaultCodingSystem = CodingSystem.ICD10,
            DefaultFollowUpDays = 14,
            VitalSignsConfigJson = """{"showTemperature":false,"showWeight":true,"showRespiratoryRate":false,"showBloodPressure":true,"customVitals":[]}""",
            SectionsJson = """[{"name":"Mental Status Examination","displayOrder":1,"columns":2,"fields":[{"name":"Appearance","label":"Appearance","fieldType":"Select","options":["Well-groomed","Disheveled","Bizarre","Age-appropriate","Older than stated age"]},{"name":"Behavior","label":"Behavior / Psychomotor","fieldType":"Select","options":["Calm & Cooperative","Agitated","Retarded","Restless","Guarded","Hostile"]},{"name":"Speech","label":"Speech","fieldType":"Select","options":["Normal","Pressured","Slow","Soft","Loud","Tangential"]},{"name":"Mood","label":"Mood (patient-reported)","fieldType":"Text"},{"name":"Affect","label":"Affect (observed)","fieldType":"Select","options":["Euthymic","Depressed","Anxious","Irritable","Flat","Blunted","Labile","Euphoric"]},{"name":"ThoughtProcess","label":"Thought Process","fieldType":"Select","options":["Linear & Goal-directed","Circumstantial","Tangential","Loose Associations","Flight of Ideas","Thought Blocking"]},{"name":"ThoughtContent","label":"Thought Content","fieldType":"Select","options":["Unremarkable","Suicidal Ideation","Homicidal Ideation","Delusions","Obsessions","Paranoia","Phobias"]},{"name":"Perceptions","label":"Perceptions","fieldType":"Select","options":["No Hallucinations","Auditory Hallucinations","Visual Hallucinations","Tactile Hallucinations","Command Hallucinations"]},{"name":"Cognition","label":"Cognition / Sensorium","fieldType":"Select","options":["Alert & Oriented x4","Oriented x3","Oriented x2","Confused","Impaired Memory"]},{"name":"Insight","label":"Insight","fieldType":"Select","options":["Good","Fair","Poor","Absent"]},{"name":"Judgment","label":"Judgment","fieldType":"Select","options":["Good","Fair","Poor","Impaired"]}]},{"name":"Risk Assessment","displayOrder":2,"columns":2,"fields":[{"name":"SuicideRisk","label":"Suicide Risk","fieldType":"Select","required":true,"options":["None","Low","Moderate","High","Imminent"]},{"name":"SelfHarmRisk","label":"Self-Harm Risk","fieldType":"Select","options":["None","Low","Moderate","High"]},{"name":"ViolenceRisk","label":"Violence Risk","fieldType":"Select","options":["None","Low","Moderate","High"]},{"name":"SafetyPlan","label":"Safety Plan","fieldType":"TextArea","lines":3,"colSpan":2}]},{"name":"Session","displayOrder":3,"columns":2,"fields":[{"name":"SessionType","label":"Session Type","fieldType":"Select","options":["Initial Evaluation","Follow-up","Medication Management","Psychotherapy","Crisis Intervention"]},{"name":"SessionDuration","label":"Duration (min)","fieldType":"Number","min":5,"max":120},{"name":"SessionNotes","label":"Session Notes","fieldType":"TextArea","lines":4,"colSpan":2}]}]"""
        },

        // ── 10. ENT ─────────────────────────────────────────────────────
        new ExaminationTemplate
        {
            Id = Guid.Parse("10000001-0001-0001-0001-000000000010"),
            CreatedAt = new DateTime(2026, 4, 1, 0, 0, 0, DateTimeKind.Utc),
            Name = "ENT (Otolaryngology)",
            ClinicType = ClinicType.ENT,
            DefaultCodingSystem = CodingSystem.CPT,
            DefaultFollowUpDays = 14,
            VitalSignsConfigJson = """{"showTemperature":true,"showWeight":false,"showRespiratoryRate":false,"showBloodPressure":false,"customVitals":[]}""",
            SectionsJson = """[{"name":"Ear Examination","displayOrder":1,"columns":2,"fields":[{"name":"Ear_Right_Canal","label":"Right Ear Canal","fieldType":"Select","options":["Normal","Cerumen Impacted","Otitis Externa","Foreign Body"]},{"name":"Ear_Left_Canal","label":"Left Ear Canal","fieldType":"Select","options":["Normal","Cerumen Impacted","Otitis Externa","Foreign Body"]},{"name":"Ear_Right_TM","label":"Right TM","fieldType":"Select","options":["Normal / Intact","Retracted","Bulging","Perforated","Effusion"]},{"name":"Ear_Left_TM","label":"Left TM","fieldType":"Select","options":["Normal / Intact","Retracted","Bulging","Perforated","Effusion"]},{"name":"HearingAssessment","label":"Hearing Assessment","fieldType":"Select","options":["Normal","Conductive Loss","Sensorineural Loss","Mixed Loss"]}]},{"name":"Nose & Sinus","displayOrder":2,"columns":2,"fields":[{"name":"NasalMucosa","label":"Nasal Mucosa","fieldType":"Select","options":["Normal","Congested","Pale / Boggy","Erythematous"]},{"name":"Septum","label":"Nasal Septum","fieldType":"Select","options":["Midline","Deviated Left","Deviated Right"]},{"name":"Turbinates","label":"Turbinates","fieldType":"Select","options":["Normal","Hypertrophied","Atrophic"]},{"name":"NasalDischarge","label":"Nasal Discharge","fieldType":"Select","options":["None","Clear","Mucopurulent","Bloody"]},{"name":"SinusTenderness","label":"Sinus Tenderness","fieldType":"Select","options":["None","Maxillary","Frontal","Ethmoid","Sphenoid"]}]},{"name":"Throat & Larynx","displayOrder":3,"columns":2,"fields":[{"name":"OralCavity","label":"Oral Cavity","fieldType":"TextArea","lines":2},{"name":"Tonsils","label":"Tonsils","fieldType":"Select","options":["Normal","Grade 1","Grade 2","Grade 3","Grade 4","Absent (Tonsillectomy)"]},{"name":"Pharynx","label":"Pharynx","fieldType":"Select","options":["Normal","Erythematous","Exudate Present","Post-nasal Drip"]},{"name":"VoiceAssessment","label":"Voice Assessment","fieldType":"Select","options":["Normal","Hoarse","Breathy","Strained"]}]}]"""
        },
    };

    /// <summary>
    /// Returns the seeded template for the given clinic type, or a minimal generic
    /// template for clinic types that don't have a specialised one.
    /// </summary>
    public static ExaminationTemplate GetDefault(ClinicType type)
    {
        // FirstOrDefault takes the first template whose ClinicType matches, so if two list entries
        // shared a type, only the earlier one would ever be returned. It yields null when none
        // match, which sends the type to the generated fallback below.
        var seeded = GetSeededTemplates()
            .FirstOrDefault(t => t.ClinicType == type);
        // A seeded match is returned unchanged, so a seeded template always takes precedence over
        // any switch arm for the same type. For example, ClinicType.Dental matches the second list
        // entry and comes back with CDT and 180 follow-up days. ClinicType.Radiology matches
        // nothing and falls through to the generated template. That template never sets
        // DefaultFollowUpDays and leaves VitalSignsConfigJson as an empty JSON object, so callers
        // can see different shapes depending on which path a type takes.
        if (seeded is not null) return seeded;

        // Only types without a seeded template reach this switch, so an arm for a seeded type
        // would never run. Any other value throws ArgumentOutOfRangeException: a ClinicType member
        // with neither a seeded template nor an arm here, or an undefined integer cast to
        // ClinicType. GetAll passes every enum member through this method, so it throws in the
        // same case.
        var (name, sections) = type switch
        {
            ClinicType.Radiology => ("Radiology", new[] { "Clinical indication", "Imaging technique", "Findings", "Impression" }),
            ClinicType.Urology => ("Urology", new[] { "Urinary symptoms", "Urological examination", "Investigation findings", "Management plan" }),
            ClinicType.Neurology => ("Neurology", new[] { "Neurological history", "Cranial nerves", "Motor examination", "Sensory examination", "Reflexes and coordination", "Gait" }),
            ClinicType.Pulmonology => ("Pulmonology", new[] { "Respiratory symptoms", "Exposure history", "Chest examination", "Pulmonary function findings", "Management plan" }),
            ClinicType.Gastroenterology => ("Gastroenterology", new[] { "Gastrointestinal symptoms", "Abdominal examination", "Endoscopy findings", "Investigation findings", "Management plan" }),
            ClinicType.Endocrinology => ("Endocrinology", new[] { "Endocrine history", "Endocrine examination", "Glucose monitoring", "Hormonal investigations", "Management plan" }),
            ClinicType.Rheumatology => ("Rheumatology", new[] { "Joint symptoms", "Joint examination", "Extra-articular findings", "Functional assessment", "Management plan" }),
            ClinicType.Oncology => ("Oncology", new[] { "Oncological history", "Examination findings", "Pathology and imaging", "Current treatment", "Treatment tolerance", "Management plan" }),
            ClinicType.Custom => ("Custom", new[] { "Examination findings", "Management plan" }),
            ClinicType.Pharmacy => ("Pharmacy", new[] { "Medication review", "Counselling", "Management plan" }),
            ClinicType.HomeCare => ("Home Care", new[] { "Home assessment", "Examination findings", "Care plan" }),
            _ => throw new ArgumentOutOfRangeException(nameof(type)),
        };

        // The fallback Id keeps the seeded prefix and puts (int)type + 1 in the last group, padded
        // to twelve decimal digits. For example, an enum value of 12 gives
        // 10000001-0001-0001-0001-000000000013, and the same type always yields the same Id.
        // Decimal digits are valid hex, so this parses for any non-negative value. A negative
        // value would put a minus sign in the group, and Guid.Parse would throw.
        return new ExaminationTemplate
        {
            Id = Guid.Parse($"10000001-0001-0001-0001-{((int)type + 1):000000000000}"),
            CreatedAt = new DateTime(2026, 4, 1, 0, 0, 0, DateTimeKind.Utc),
            Name = name,
            ClinicType = type,
            DefaultCodingSystem = ClinicModules.GetDefaultCodingSystem(type),
            VitalSignsConfigJson = "{}",
            SectionsJson = System.Text.Json.JsonSerializer.Serialize(new[]
            {
                new { name = $"{name} examination", displayOrder = 1, columns = 2,
                    fields = sections.Select((label, index) => new
                    {
                        name = $"{type}_{index}",
                        label,
                        fieldType = "TextArea",
                        lines = 2
                    }) }
            })
        };
    }

    /// <summary>
    /// This is lazy: nothing is built until the result is enumerated, and each enumeration builds
    /// everything again. An ArgumentOutOfRangeException from GetDefault therefore surfaces during
    /// enumeration, not at this call. It yields one template per value Enum.GetValues returns, in
    /// that order, so seeded and generated templates come out in enum order rather than list order.
    /// </summary>
    public static IEnumerable<ExaminationTemplate> GetAll()
        => Enum.GetValues<ClinicType>().Select(GetDefault);
}
