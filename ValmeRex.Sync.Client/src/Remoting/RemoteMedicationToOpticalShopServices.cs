using System;
using System.CodeDom.Compiler;
using System.Threading.Tasks;

#pragma warning disable CS1591

namespace ValmeRex.Sync.Client.Remoting
{
    [GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
    internal sealed class RemoteMedicationAdherenceService : global::ValmeRex.Services.Interfaces.IMedicationAdherenceService
    {
        private const string Service = "MedicationAdherenceService";
        private readonly RemoteServiceInvoker _invoker;
        public RemoteMedicationAdherenceService(RemoteServiceInvoker invoker) { _invoker = invoker; }
        /// <inheritdoc />
        public Task<global::ValmeRex.Services.OperationResult<System.Collections.Generic.IEnumerable<global::ValmeRex.Services.DTOs.MedicationAdherenceDto>>> GetPatientAdherenceAsync(global::System.Guid patientId, global::System.Threading.CancellationToken ct) => _invoker.InvokeAsync<System.Collections.Generic.IEnumerable<global::ValmeRex.Services.DTOs.MedicationAdherenceDto>>(Service, "GetPatientAdherenceAsync", new System.Collections.Generic.Dictionary<string, object?> { ["patientId"] = patientId }, ct);
        /// <inheritdoc />
        public Task<global::ValmeRex.Services.OperationResult<global::ValmeRex.Services.DTOs.MedicationAdherenceDto>> RecordAdherenceAsync(global::ValmeRex.Services.DTOs.MedicationAdherenceDto dto, global::System.Threading.CancellationToken ct) => _invoker.InvokeAsync<global::ValmeRex.Services.DTOs.MedicationAdherenceDto>(Service, "RecordAdherenceAsync", new System.Collections.Generic.Dictionary<string, object?> { ["dto"] = dto }, ct);
        /// <inheritdoc />
        public Task<global::ValmeRex.Services.OperationResult<global::ValmeRex.Services.DTOs.MedicationAdherenceDto>> UpdateAdherenceAsync(global::System.Guid id, global::ValmeRex.Services.DTOs.MedicationAdherenceDto dto, global::System.Threading.CancellationToken ct) => _invoker.InvokeAsync<global::ValmeRex.Services.DTOs.MedicationAdherenceDto>(Service, "UpdateAdherenceAsync", new System.Collections.Generic.Dictionary<string, object?> { ["id"] = id, ["dto"] = dto }, ct);
        /// <inheritdoc />
        public Task<global::ValmeRex.Services.OperationResult> DeleteAdherenceAsync(global::System.Guid id, global::System.Threading.CancellationToken ct) => _invoker.InvokeAsync(Service, "DeleteAdherenceAsync", new System.Collections.Generic.Dictionary<string, object?> { ["id"] = id }, ct);
    }
    [GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
    internal sealed class RemoteMedicationCatalogUpdateService : global::ValmeRex.Services.Interfaces.IMedicationCatalogUpdateService
    {
        private const string Service = "MedicationCatalogUpdateService";
        private readonly RemoteServiceInvoker _invoker;
        public RemoteMedicationCatalogUpdateService(RemoteServiceInvoker invoker) { _invoker = invoker; }
        /// <inheritdoc />
        public Task<global::ValmeRex.Services.OperationResult<global::ValmeRex.Services.DTOs.MedicationCatalogUpdateResultDto>> UpdateCatalogAsync(global::System.Threading.CancellationToken cancellationToken) => _invoker.InvokeAsync<global::ValmeRex.Services.DTOs.MedicationCatalogUpdateResultDto>(Service, "UpdateCatalogAsync", RemoteServiceInvoker.NoArguments, cancellationToken);
    }
    [GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
    internal sealed class RemoteMedicationService : global::ValmeRex.Services.Interfaces.IMedicationService
    {
        private const string Service = "MedicationService";
        private readonly RemoteServiceInvoker _invoker;
        public RemoteMedicationService(RemoteServiceInvoker invoker) { _invoker = invoker; }
        /// <inheritdoc />
        public Task<global::ValmeRex.Services.OperationResult<System.Collections.Generic.IEnumerable<global::ValmeRex.Services.DTOs.MedicationDto>>> GetAllMedicationsAsync(global::System.Threading.CancellationToken cancellationToken) => _invoker.InvokeAsync<System.Collections.Generic.IEnumerable<global::ValmeRex.Services.DTOs.MedicationDto>>(Service, "GetAllMedicationsAsync", RemoteServiceInvoker.NoArguments, cancellationToken);
        /// <inheritdoc />
        public Task<global::ValmeRex.Services.OperationResult<System.Collections.Generic.IEnumerable<global::ValmeRex.Services.DTOs.MedicationDto>>> SearchMedicationsAsync(string searchTerm, global::System.Threading.CancellationToken cancellationToken) => _invoker.InvokeAsync<System.Collections.Generic.IEnumerable<global::ValmeRex.Services.DTOs.MedicationDto>>(Service, "SearchMedicationsAsync", new System.Collections.Generic.Dictionary<string, object?> { ["searchTerm"] = searchTerm }, cancellationToken);
        /// <inheritdoc />
        public Task<global::ValmeRex.Services.OperationResult<global::ValmeRex.Services.DTOs.MedicationDto>> GetMedicationByIdAsync(global::System.Guid id, global::System.Threading.CancellationToken cancellationToken) => _invoker.InvokeAsync<global::ValmeRex.Services.DTOs.MedicationDto>(Service, "GetMedicationByIdAsync", new System.Collections.Generic.Dictionary<string, object?> { ["id"] = id }, cancellationToken);
        /// <inheritdoc />
        public Task<global::ValmeRex.Services.OperationResult<global::ValmeRex.Services.DTOs.MedicationDto>> CreateMedicationAsync(global::ValmeRex.Services.DTOs.MedicationCreateUpdateDto dto, global::System.Threading.CancellationToken cancellationToken) => _invoker.InvokeAsync<global::ValmeRex.Services.DTOs.MedicationDto>(Service, "CreateMedicationAsync", new System.Collections.Generic.Dictionary<string, object?> { ["dto"] = dto }, cancellationToken);
        /// <inheritdoc />
        public Task<global::ValmeRex.Services.OperationResult<global::ValmeRex.Services.DTOs.MedicationDto>> UpdateMedicationAsync(global::ValmeRex.Services.DTOs.MedicationCreateUpdateDto dto, global::System.Threading.CancellationToken cancellationToken) => _invoker.InvokeAsync<global::ValmeRex.Services.DTOs.MedicationDto>(Service, "UpdateMedicationAsync", new System.Collections.Generic.Dictionary<string, object?> { ["dto"] = dto }, cancellationToken);
        /// <inheritdoc />
        public Task<global::ValmeRex.Services.OperationResult> DeleteMedicationAsync(global::System.Guid id, global::System.Threading.CancellationToken cancellationToken) => _invoker.InvokeAsync(Service, "DeleteMedicationAsync", new System.Collections.Generic.Dictionary<string, object?> { ["id"] = id }, cancellationToken);
    }
    [GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
    internal sealed class RemoteMedicationStatementService : global::ValmeRex.Services.Interfaces.IMedicationStatementService
    {
        private const string Service = "MedicationStatementService";
        private readonly RemoteServiceInvoker _invoker;
        public RemoteMedicationStatementService(RemoteServiceInvoker invoker) { _invoker = invoker; }
        /// <inheritdoc />
        public Task<global::ValmeRex.Services.OperationResult<System.Collections.Generic.IEnumerable<global::ValmeRex.Services.DTOs.MedicationStatementDto>>> GetPatientStatementsAsync(global::System.Guid patientId, global::System.Threading.CancellationToken ct) => _invoker.InvokeAsync<System.Collections.Generic.IEnumerable<global::ValmeRex.Services.DTOs.MedicationStatementDto>>(Service, "GetPatientStatementsAsync", new System.Collections.Generic.Dictionary<string, object?> { ["patientId"] = patientId }, ct);
        /// <inheritdoc />
        public Task<global::ValmeRex.Services.OperationResult<global::ValmeRex.Services.DTOs.MedicationStatementDto>> GetStatementByIdAsync(global::System.Guid id, global::System.Threading.CancellationToken ct) => _invoker.InvokeAsync<global::ValmeRex.Services.DTOs.MedicationStatementDto>(Service, "GetStatementByIdAsync", new System.Collections.Generic.Dictionary<string, object?> { ["id"] = id }, ct);
        /// <inheritdoc />
        public Task<global::ValmeRex.Services.OperationResult<global::ValmeRex.Services.DTOs.MedicationStatementDto>> CreateStatementAsync(global::ValmeRex.Services.DTOs.MedicationStatementDto dto, global::System.Threading.CancellationToken ct) => _invoker.InvokeAsync<global::ValmeRex.Services.DTOs.MedicationStatementDto>(Service, "CreateStatementAsync", new System.Collections.Generic.Dictionary<string, object?> { ["dto"] = dto }, ct);
        /// <inheritdoc />
        public Task<global::ValmeRex.Services.OperationResult<global::ValmeRex.Services.DTOs.MedicationStatementDto>> UpdateStatementAsync(global::System.Guid id, global::ValmeRex.Services.DTOs.MedicationStatementDto dto, global::System.Threading.CancellationToken ct) => _invoker.InvokeAsync<global::ValmeRex.Services.DTOs.MedicationStatementDto>(Service, "UpdateStatementAsync", new System.Collections.Generic.Dictionary<string, object?> { ["id"] = id, ["dto"] = dto }, ct);
        /// <inheritdoc />
        public Task<global::ValmeRex.Services.OperationResult> DeleteStatementAsync(global::System.Guid id, global::System.Threading.CancellationToken ct) => _invoker.InvokeAsync(Service, "DeleteStatementAsync", new System.Collections.Generic.Dictionary<string, object?> { ["id"] = id }, ct);
    }
    [GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
    internal sealed class RemoteNoShowAnalyticsService : global::ValmeRex.Services.Interfaces.INoShowAnalyticsService
    {
        private const string Service = "NoShowAnalyticsService";
        private readonly RemoteServiceInvoker _invoker;
        public RemoteNoShowAnalyticsService(RemoteServiceInvoker invoker) { _invoker = invoker; }
        /// <inheritdoc />
        public Task<global::ValmeRex.Services.OperationResult<global::ValmeRex.Services.DTOs.NoShowAnalyticsDto>> GetAnalyticsAsync(global::System.DateTime startDate, global::System.DateTime endDate, global::System.Threading.CancellationToken ct) => _invoker.InvokeAsync<global::ValmeRex.Services.DTOs.NoShowAnalyticsDto>(Service, "GetAnalyticsAsync", new System.Collections.Generic.Dictionary<string, object?> { ["startDate"] = startDate, ["endDate"] = endDate }, ct);
    }
    [GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
    internal sealed class RemoteNoShowPredictionService : global::ValmeRex.Services.Interfaces.INoShowPredictionService
    {
        private const string Service = "NoShowPredictionService";
        private readonly RemoteServiceInvoker _invoker;
        public RemoteNoShowPredictionService(RemoteServiceInvoker invoker) { _invoker = invoker; }
        /// <inheritdoc />
        public Task<global::ValmeRex.Services.OperationResult<global::ValmeRex.Services.DTOs.NoShowPredictionDto>> PredictAsync(global::System.Guid patientId, global::System.Guid? bookingId, global::System.Threading.CancellationToken cancellationToken) => _invoker.InvokeAsync<global::ValmeRex.Services.DTOs.NoShowPredictionDto>(Service, "PredictAsync", new System.Collections.Generic.Dictionary<string, object?> { ["patientId"] = patientId, ["bookingId"] = bookingId }, cancellationToken);
        /// <inheritdoc />
        public Task<global::ValmeRex.Services.OperationResult<System.Collections.Generic.IEnumerable<global::ValmeRex.Services.DTOs.NoShowPredictionDto>>> GetHighRiskBookingsAsync(global::System.DateTime date, global::System.Threading.CancellationToken cancellationToken) => _invoker.InvokeAsync<System.Collections.Generic.IEnumerable<global::ValmeRex.Services.DTOs.NoShowPredictionDto>>(Service, "GetHighRiskBookingsAsync", new System.Collections.Generic.Dictionary<string, object?> { ["date"] = date }, cancellationToken);
    }
    [GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
    internal sealed class RemoteNotificationService : global::ValmeRex.Services.Interfaces.INotificationService
    {
        private const string Service = "NotificationService";
        private readonly RemoteServiceInvoker _invoker;
        public RemoteNotificationService(RemoteServiceInvoker invoker) { _invoker = invoker; }
        /// <inheritdoc />
        public Task<global::ValmeRex.Services.DTOs.NotificationDto> CreateAsync(global::ValmeRex.Services.DTOs.CreateNotificationDto dto) => _invoker.InvokeValueAsync<global::ValmeRex.Services.DTOs.NotificationDto>(Service, "CreateAsync", new System.Collections.Generic.Dictionary<string, object?> { ["dto"] = dto });
        /// <inheritdoc />
        public Task<global::System.Collections.Generic.List<global::ValmeRex.Services.DTOs.NotificationDto>> GetUserNotificationsAsync(global::System.Guid userId, global::System.Boolean unreadOnly) => _invoker.InvokeValueAsync<global::System.Collections.Generic.List<global::ValmeRex.Services.DTOs.NotificationDto>>(Service, "GetUserNotificationsAsync", new System.Collections.Generic.Dictionary<string, object?> { ["userId"] = userId, ["unreadOnly"] = unreadOnly });
        /// <inheritdoc />
        public Task<global::ValmeRex.Services.DTOs.NotificationSummaryDto> GetUserSummaryAsync(global::System.Guid userId) => _invoker.InvokeValueAsync<global::ValmeRex.Services.DTOs.NotificationSummaryDto>(Service, "GetUserSummaryAsync", new System.Collections.Generic.Dictionary<string, object?> { ["userId"] = userId });
        /// <inheritdoc />
        public Task MarkAsReadAsync(global::System.Guid notificationId, global::System.Guid userId) => _invoker.InvokeVoidAsync(Service, "MarkAsReadAsync", new System.Collections.Generic.Dictionary<string, object?> { ["notificationId"] = notificationId, ["userId"] = userId });
        /// <inheritdoc />
        public Task MarkAllAsReadAsync(global::System.Guid userId) => _invoker.InvokeVoidAsync(Service, "MarkAllAsReadAsync", new System.Collections.Generic.Dictionary<string, object?> { ["userId"] = userId });
        /// <inheritdoc />
        public Task DeleteAsync(global::System.Guid notificationId, global::System.Guid userId) => _invoker.InvokeVoidAsync(Service, "DeleteAsync", new System.Collections.Generic.Dictionary<string, object?> { ["notificationId"] = notificationId, ["userId"] = userId });
        /// <inheritdoc />
        public Task DeleteExpiredAsync() => RemoteServiceInvoker.ServerOnlyVoid();
        /// <inheritdoc />
        public Task CreateAppointmentReminderAsync(global::System.Guid bookingId, global::System.Guid userId, global::System.DateTime appointmentTime) => _invoker.InvokeVoidAsync(Service, "CreateAppointmentReminderAsync", new System.Collections.Generic.Dictionary<string, object?> { ["bookingId"] = bookingId, ["userId"] = userId, ["appointmentTime"] = appointmentTime });
        /// <inheritdoc />
        public Task CreateFollowUpReminderAsync(global::System.Guid examinationId, global::System.Guid userId, global::System.DateTime followUpDate) => _invoker.InvokeVoidAsync(Service, "CreateFollowUpReminderAsync", new System.Collections.Generic.Dictionary<string, object?> { ["examinationId"] = examinationId, ["userId"] = userId, ["followUpDate"] = followUpDate });
        /// <inheritdoc />
        public Task CreateLabResultReadyAsync(global::System.Guid labOrderId, global::System.Guid userId, global::System.Guid patientId) => _invoker.InvokeVoidAsync(Service, "CreateLabResultReadyAsync", new System.Collections.Generic.Dictionary<string, object?> { ["labOrderId"] = labOrderId, ["userId"] = userId, ["patientId"] = patientId });
        /// <inheritdoc />
        public Task CreatePaymentDueAsync(global::System.Guid invoiceId, global::System.Guid userId, global::System.Decimal amount) => _invoker.InvokeVoidAsync(Service, "CreatePaymentDueAsync", new System.Collections.Generic.Dictionary<string, object?> { ["invoiceId"] = invoiceId, ["userId"] = userId, ["amount"] = amount });
    }
    [GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
    internal sealed class RemoteOnlineBookingService : global::ValmeRex.Services.Interfaces.IOnlineBookingService
    {
        private const string Service = "OnlineBookingService";
        private readonly RemoteServiceInvoker _invoker;
        public RemoteOnlineBookingService(RemoteServiceInvoker invoker) { _invoker = invoker; }
        /// <inheritdoc />
        public Task<global::ValmeRex.Services.OperationResult<System.Collections.Generic.IEnumerable<global::ValmeRex.Services.DTOs.OnlineBookingRequestDto>>> GetRequestsAsync(string? status, global::System.Threading.CancellationToken cancellationToken) => _invoker.InvokeAsync<System.Collections.Generic.IEnumerable<global::ValmeRex.Services.DTOs.OnlineBookingRequestDto>>(Service, "GetRequestsAsync", new System.Collections.Generic.Dictionary<string, object?> { ["status"] = status }, cancellationToken);
        /// <inheritdoc />
        public Task<global::ValmeRex.Services.OperationResult<global::ValmeRex.Services.DTOs.OnlineBookingRequestDto>> GetRequestByIdAsync(global::System.Guid id, global::System.Threading.CancellationToken cancellationToken) => _invoker.InvokeAsync<global::ValmeRex.Services.DTOs.OnlineBookingRequestDto>(Service, "GetRequestByIdAsync", new System.Collections.Generic.Dictionary<string, object?> { ["id"] = id }, cancellationToken);
        /// <inheritdoc />
        public Task<global::ValmeRex.Services.OperationResult<global::ValmeRex.Services.DTOs.OnlineBookingRequestDto>> SubmitRequestAsync(global::ValmeRex.Services.DTOs.OnlineBookingRequestCreateDto dto, global::System.Threading.CancellationToken cancellationToken) => _invoker.InvokeAsync<global::ValmeRex.Services.DTOs.OnlineBookingRequestDto>(Service, "SubmitRequestAsync", new System.Collections.Generic.Dictionary<string, object?> { ["dto"] = dto }, cancellationToken);
        /// <inheritdoc />
        public Task<global::ValmeRex.Services.OperationResult<global::ValmeRex.Services.DTOs.OnlineBookingRequestDto>> ConfirmRequestAsync(global::System.Guid id, global::System.Guid bookingId, global::System.Threading.CancellationToken cancellationToken) => _invoker.InvokeAsync<global::ValmeRex.Services.DTOs.OnlineBookingRequestDto>(Service, "ConfirmRequestAsync", new System.Collections.Generic.Dictionary<string, object?> { ["id"] = id, ["bookingId"] = bookingId }, cancellationToken);
        /// <inheritdoc />
        public Task<global::ValmeRex.Services.OperationResult<global::ValmeRex.Services.DTOs.OnlineBookingRequestDto>> RejectRequestAsync(global::System.Guid id, string reason, global::System.Threading.CancellationToken cancellationToken) => _invoker.InvokeAsync<global::ValmeRex.Services.DTOs.OnlineBookingRequestDto>(Service, "RejectRequestAsync", new System.Collections.Generic.Dictionary<string, object?> { ["id"] = id, ["reason"] = reason }, cancellationToken);
        /// <inheritdoc />
        public Task<global::ValmeRex.Services.OperationResult> CancelRequestAsync(global::System.Guid id, global::System.Threading.CancellationToken cancellationToken) => _invoker.InvokeAsync(Service, "CancelRequestAsync", new System.Collections.Generic.Dictionary<string, object?> { ["id"] = id }, cancellationToken);
        /// <inheritdoc />
        public Task<global::ValmeRex.Services.OperationResult<global::ValmeRex.Services.DTOs.OnlineBookingConfigDto>> GetConfigAsync(global::System.Threading.CancellationToken cancellationToken) => _invoker.InvokeAsync<global::ValmeRex.Services.DTOs.OnlineBookingConfigDto>(Service, "GetConfigAsync", RemoteServiceInvoker.NoArguments, cancellationToken);
        /// <inheritdoc />
        public Task<global::ValmeRex.Services.OperationResult<global::ValmeRex.Services.DTOs.OnlineBookingConfigDto>> UpdateConfigAsync(global::ValmeRex.Services.DTOs.OnlineBookingConfigDto dto, global::System.Threading.CancellationToken cancellationToken) => _invoker.InvokeAsync<global::ValmeRex.Services.DTOs.OnlineBookingConfigDto>(Service, "UpdateConfigAsync", new System.Collections.Generic.Dictionary<string, object?> { ["dto"] = dto }, cancellationToken);
    }
    [GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
    internal sealed class RemoteOnlinePaymentService : global::ValmeRex.Services.Interfaces.IOnlinePaymentService
    {
        private const string Service = "OnlinePaymentService";
        private readonly RemoteServiceInvoker _invoker;
        public RemoteOnlinePaymentService(RemoteServiceInvoker invoker) { _invoker = invoker; }
        /// <inheritdoc />
        public Task<global::ValmeRex.Services.OperationResult<System.Collections.Generic.IEnumerable<global::ValmeRex.Services.DTOs.OnlinePaymentDto>>> GetPaymentsAsync(global::System.DateTime? from, global::System.DateTime? to, global::System.Threading.CancellationToken cancellationToken) => _invoker.InvokeAsync<System.Collections.Generic.IEnumerable<global::ValmeRex.Services.DTOs.OnlinePaymentDto>>(Service, "GetPaymentsAsync", new System.Collections.Generic.Dictionary<string, object?> { ["from"] = from, ["to"] = to }, cancellationToken);
        /// <inheritdoc />
        public Task<global::ValmeRex.Services.OperationResult<global::ValmeRex.Services.DTOs.OnlinePaymentDto>> InitiatePaymentAsync(global::ValmeRex.Services.DTOs.OnlinePaymentDto dto, global::System.Threading.CancellationToken cancellationToken) => _invoker.InvokeAsync<global::ValmeRex.Services.DTOs.OnlinePaymentDto>(Service, "InitiatePaymentAsync", new System.Collections.Generic.Dictionary<string, object?> { ["dto"] = dto }, cancellationToken);
        /// <inheritdoc />
        public Task<global::ValmeRex.Services.OperationResult<global::ValmeRex.Services.DTOs.OnlinePaymentDto>> UpdatePaymentStatusAsync(global::System.Guid id, string status, string? transactionId, global::System.Threading.CancellationToken cancellationToken) => _invoker.InvokeAsync<global::ValmeRex.Services.DTOs.OnlinePaymentDto>(Service, "UpdatePaymentStatusAsync", new System.Collections.Generic.Dictionary<string, object?> { ["id"] = id, ["status"] = status, ["transactionId"] = transactionId }, cancellationToken);
        /// <inheritdoc />
        public Task<global::ValmeRex.Services.OperationResult<global::ValmeRex.Services.DTOs.OnlinePaymentDto>> RefundPaymentAsync(global::System.Guid id, global::System.Decimal amount, global::System.Threading.CancellationToken cancellationToken) => _invoker.InvokeAsync<global::ValmeRex.Services.DTOs.OnlinePaymentDto>(Service, "RefundPaymentAsync", new System.Collections.Generic.Dictionary<string, object?> { ["id"] = id, ["amount"] = amount }, cancellationToken);
    }
    [GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
    internal sealed class RemoteOpticalShopService : global::ValmeRex.Services.Interfaces.IOpticalShopService
    {
        private const string Service = "OpticalShopService";
        private readonly RemoteServiceInvoker _invoker;
        public RemoteOpticalShopService(RemoteServiceInvoker invoker) { _invoker = invoker; }
        /// <inheritdoc />
        public Task<global::ValmeRex.Services.OperationResult<System.Collections.Generic.IEnumerable<global::ValmeRex.Services.DTOs.EyePrescriptionDto>>> GetPrescriptionsByPatientAsync(global::System.Guid patientId, global::System.Threading.CancellationToken ct) => _invoker.InvokeAsync<System.Collections.Generic.IEnumerable<global::ValmeRex.Services.DTOs.EyePrescriptionDto>>(Service, "GetPrescriptionsByPatientAsync", new System.Collections.Generic.Dictionary<string, object?> { ["patientId"] = patientId }, ct);
        /// <inheritdoc />
        public Task<global::ValmeRex.Services.OperationResult<global::ValmeRex.Services.DTOs.EyePrescriptionDto>> GetPrescriptionByIdAsync(global::System.Guid id, global::System.Threading.CancellationToken ct) => _invoker.InvokeAsync<global::ValmeRex.Services.DTOs.EyePrescriptionDto>(Service, "GetPrescriptionByIdAsync", new System.Collections.Generic.Dictionary<string, object?> { ["id"] = id }, ct);
        /// <inheritdoc />
        public Task<global::ValmeRex.Services.OperationResult<global::ValmeRex.Services.DTOs.EyePrescriptionDto>> CreatePrescriptionAsync(global::ValmeRex.Services.DTOs.EyePrescriptionCreateUpdateDto dto, global::System.Threading.CancellationToken ct) => _invoker.InvokeAsync<global::ValmeRex.Services.DTOs.EyePrescriptionDto>(Service, "CreatePrescriptionAsync", new System.Collections.Generic.Dictionary<string, object?> { ["dto"] = dto }, ct);
        /// <inheritdoc />
        public Task<global::ValmeRex.Services.OperationResult<global::ValmeRex.Services.DTOs.EyePrescriptionDto>> UpdatePrescriptionAsync(global::ValmeRex.Services.DTOs.EyePrescriptionCreateUpdateDto dto, global::System.Threading.CancellationToken ct) => _invoker.InvokeAsync<global::ValmeRex.Services.DTOs.EyePrescriptionDto>(Service, "UpdatePrescriptionAsync", new System.Collections.Generic.Dictionary<string, object?> { ["dto"] = dto }, ct);
        /// <inheritdoc />
        public Task<global::ValmeRex.Services.OperationResult> DeletePrescriptionAsync(global::System.Guid id, global::System.Threading.CancellationToken ct) => _invoker.InvokeAsync(Service, "DeletePrescriptionAsync", new System.Collections.Generic.Dictionary<string, object?> { ["id"] = id }, ct);
        /// <inheritdoc />
        public Task<global::ValmeRex.Services.OperationResult<System.Collections.Generic.IEnumerable<global::ValmeRex.Services.DTOs.LensOrderDto>>> GetLensOrdersByPatientAsync(global::System.Guid patientId, global::System.Threading.CancellationToken ct) => _invoker.InvokeAsync<System.Collections.Generic.IEnumerable<global::ValmeRex.Services.DTOs.LensOrderDto>>(Service, "GetLensOrdersByPatientAsync", new System.Collections.Generic.Dictionary<string, object?> { ["patientId"] = patientId }, ct);
        /// <inheritdoc />
        public Task<global::ValmeRex.Services.OperationResult<System.Collections.Generic.IEnumerable<global::ValmeRex.Services.DTOs.LensOrderDto>>> GetPendingLensOrdersAsync(global::System.Threading.CancellationToken ct) => _invoker.InvokeAsync<System.Collections.Generic.IEnumerable<global::ValmeRex.Services.DTOs.LensOrderDto>>(Service, "GetPendingLensOrdersAsync", RemoteServiceInvoker.NoArguments, ct);
        /// <inheritdoc />
        public Task<global::ValmeRex.Services.OperationResult<global::ValmeRex.Services.DTOs.LensOrderDto>> CreateLensOrderAsync(global::ValmeRex.Services.DTOs.LensOrderCreateDto dto, global::System.Threading.CancellationToken ct) => _invoker.InvokeAsync<global::ValmeRex.Services.DTOs.LensOrderDto>(Service, "CreateLensOrderAsync", new System.Collections.Generic.Dictionary<string, object?> { ["dto"] = dto }, ct);
        /// <inheritdoc />
        public Task<global::ValmeRex.Services.OperationResult<global::ValmeRex.Services.DTOs.LensOrderDto>> UpdateLensOrderStatusAsync(global::System.Guid id, global::ValmeRex.Data.Models.LensOrderStatus status, global::System.Threading.CancellationToken ct) => _invoker.InvokeAsync<global::ValmeRex.Services.DTOs.LensOrderDto>(Service, "UpdateLensOrderStatusAsync", new System.Collections.Generic.Dictionary<string, object?> { ["id"] = id, ["status"] = status }, ct);
        /// <inheritdoc />
        public Task<global::ValmeRex.Services.OperationResult> DeleteLensOrderAsync(global::System.Guid id, global::System.Threading.CancellationToken ct) => _invoker.InvokeAsync(Service, "DeleteLensOrderAsync", new System.Collections.Generic.Dictionary<string, object?> { ["id"] = id }, ct);
    }
}
