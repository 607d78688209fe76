using System.Collections;
using System.Reflection;
using Fenrerix.Domain;
using Fenrerix.Domain.CaseCards;
using Fenrerix.Domain.Core;
using Fenrerix.Models;
using Fenrerix.Models.CaseCards;

namespace Fenrerix.Server.CaseFiles;

/// <summary>
/// The case file and its case cards as the client reads them: only the cards the user's case-file role may read,
/// each telling whether the user may change or delete it.
/// </summary>
public static class CaseCardMapping
{
    private static readonly Dictionary<string, string> CaseFileNames = new()
    {
        [nameof(CaseFileModel.DispensationRequests)] = nameof(CaseFile.DispensationRequestCaseCards),
        [nameof(CaseFileModel.DispensationApprovals)] = nameof(CaseFile.DispensationApprovalCaseCards),
    };

    public static Type ModelTypeOf(Type caseCardType)
        => typeof(CaseCardModel).Assembly.GetTypes().Single(x => x.Name == caseCardType.Name + "Model");

    public static CaseFileModel ToModel(this CaseFile caseFile, CaseFileRole role)
    {
        var model = new CaseFileModel
        {
            CaseFileId = caseFile.CaseFileId,
            CaseFileNumber = caseFile.CaseFileNumber,
            CaseFileRole = role,
            LossEventType = caseFile.LossEventType,
            InsuranceCompanyId = caseFile.LeadInsuranceCompanyId ?? Guid.Empty,
            CaseClosed = caseFile.CaseClosed,
            InsurancePolicyNumber = caseFile.InsurancePolicyNumber,
            InjuredPartyName = caseFile.InjuredPartyName,
            DamageLocation = caseFile.DamageLocation
        };
        foreach (var property in typeof(CaseFileModel).GetProperties().Where(x => x.CanWrite))
        {
            var source = typeof(CaseFile).GetProperty(CaseFileNames.GetValueOrDefault(property.Name, property.Name));
            if (source == null)
                continue;
            if (typeof(CaseCardModel).IsAssignableFrom(property.PropertyType))
            {
                if (source.GetValue(caseFile) is CaseCard card && card.IsAuthorizedToRead(role))
                    property.SetValue(model, card.ToModel(role));
            }
            else if (source.GetValue(caseFile) is IEnumerable<CaseCard> cards && property.GetValue(model) is IList list
                     && typeof(CaseCardModel).IsAssignableFrom(property.PropertyType.GetGenericArguments()[0]))
            {
                foreach (var card in cards.Where(x => x.IsAuthorizedToRead(role)))
                    list.Add(card.ToModel(role));
            }
        }
        return model;
    }

    public static CaseCardModel ToModel(this CaseCard card, CaseFileRole role)
    {
        var model = card.CopyTo((CaseCardModel)Activator.CreateInstance(ModelTypeOf(card.GetType()))!,
            nameof(CaseCardModel.CaseCardHeader), nameof(CaseCardModel.LastChangeTransaction));
        model.CaseCardId = card.CaseCardId;
        model.CaseCardHeader = Try(() => card.CaseCardHeader) ?? "";
        model.CaseCardType = card.GetCaseCardType();
        model.AllowAttachments = card.AllowAttachments();
        model.UserIsAllowedToModify = card.IsAuthorizedToModify(role);
        model.UserIsAllowedToDelete = card.IsAuthorizedToDelete(role);
        if (card.LastChangeTransaction is { } transaction)
            model.LastChangeTransaction = new UserTransactionInfo
            {
                UserTransactionId = transaction.UserTransactionId,
                UserId = transaction.UserId,
                Timestamp = transaction.Timestamp,
                UserName = Try(() => transaction.User?.GetUserName())
            };
        switch (card, model)
        {
            case (LossEventCaseCard lossEvent, LossEventCaseCardModel lossEventModel):
                lossEventModel.LossEventDescription = lossEvent.UndeclaredLossEventDescription;
                break;
            case (DamageAssessmentCaseCard assessment, DamageAssessmentCaseCardModel assessmentModel):
                assessmentModel.DamageAssessmentItems = assessment.Items.OrderBy(x => x.Rank)
                    .Select(x => x.CopyTo(new DamageAssessmentItemModel())).ToList();
                assessmentModel.IsApproved = Try(assessment.IsApproved);
                break;
        }
        return model;
    }

    /// <summary>
    /// A new case card of the model's type, with the model's values.
    /// </summary>
    public static CaseCard ToCaseCard(this CaseCardModel model, Guid caseFileId)
    {
        var cardType = typeof(CaseCard).Assembly.GetTypes().Single(x => x.Name + "Model" == model.GetType().Name);
        var card = model.CopyTo((CaseCard)Activator.CreateInstance(cardType)!, nameof(CaseCard.CaseFileId));
        card.CaseFileId = caseFileId;
        if ((card, model) is (LossEventCaseCard lossEvent, LossEventCaseCardModel lossEventModel) && !lossEventModel.IsDeclared)
        {
            lossEvent.UndeclaredLossEventType = lossEventModel.LossEventType;
            lossEvent.UndeclaredLossEventDate = lossEventModel.LossEventDate;
            lossEvent.UndeclaredLossEventDescription = lossEventModel.LossEventDescription;
        }
        return card;
    }

    private static T? Try<T>(Func<T> value)
    {
        try
        {
            return value();
        }
        catch (Exception e) when (e is NullReferenceException or InvalidOperationException)
        {
            return default;
        }
    }
}
