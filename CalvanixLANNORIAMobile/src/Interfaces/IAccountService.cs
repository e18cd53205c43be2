/*
 * Declares the account operations for a subscriber. These cover reading the profile, services,
 * plans and promote buttons; changing plan, status, resource balances and criteria; activating or
 * deactivating services; and requesting billing data. Every method is asynchronous, keyed by a
 * username, and cancellable through an optional token that defaults to none. Single records come
 * back wrapped in Content<T> and collections in ContentList<T>, while the profiles and bill detail
 * calls return their own aggregate types.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.AccountService;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;

namespace Calvanix.LANNORIA.Mobile.Interfaces
{
  public interface IAccountService
  {
    /// <summary>
    /// The include flags default to false and infoContent to null, so a call that passes only a
    /// username asks for none of the optional parts.
    /// </summary>
    Task<Content<SubscriberInfoMetadata>> GetProfileAsync(
      string username,
      bool includeMetadata = false,
      bool includeContent = false,
      bool includeChildContent = false,
      string infoContent = null,
      CancellationToken cancellationToken = default
    );

    /// <summary>
    /// This method, DeactivateServiceAsync and ToggleServiceAsync address a service by its external
    /// id, not by the id that GetServiceByIdAsync takes.
    /// </summary>
    Task ActivateServiceAsync(
      string username,
      long externalServiceId,
      CancellationToken cancellationToken = default
    );

    Task DeactivateServiceAsync(
      string username,
      long externalServiceId,
      CancellationToken cancellationToken = default
    );

    /// <summary>
    /// Takes the target state as a bool, so a caller holding a switch value can pass it directly
    /// instead of choosing between ActivateServiceAsync and DeactivateServiceAsync.
    /// </summary>
    Task ToggleServiceAsync(
      string username,
      long externalServiceId,
      bool state,
      CancellationToken cancellationToken = default
    );
    Task<Content<Service>> GetServiceByIdAsync(
      string username,
      long serviceId,
      CancellationToken cancellationToken = default
    );

    Task<Content<Service>> GetServiceByExternalIdAsync(
      string username,
      long externalServiceId,
      CancellationToken cancellationToken = default
    );

    /// <summary>
    /// The available and active service lists share one parameter shape; excludeMetadata is a
    /// string that stays null unless the caller sets it.
    /// </summary>
    Task<ContentList<Service>> GetAvailableServicesAsync(
      string username,
      bool includeMetadata = false,
      bool includeChildContent = false,
      string excludeMetadata = null,
      CancellationToken cancellationToken = default
    );

    Task<ContentList<Service>> GetActiveServicesAsync(
      string username,
      bool includeMetadata = false,
      bool includeChildContent = false,
      string excludeMetadata = null,
      CancellationToken cancellationToken = default
    );

    Task<Content<Plan>> GetPlanByIdAsync(
      string username,
      long planId,
      CancellationToken cancellationToken = default
    );

    Task<ContentList<Plan>> GetAvailablePlansAsync(
      string username,
      bool includeMetadata = false,
      bool includeChildContent = false,
      string excludeMetadata = null,
      CancellationToken cancellationToken = default
    );

    Task<Content<Plan>> GetUserPlanAsync(
      string username,
      CancellationToken cancellationToken = default
    );

    /// <summary>
    /// Unlike GetPlanByIdAsync, this method identifies the plan by its external id.
    /// </summary>
    Task ChangePlanAsync(string username, long externalPlanId, CancellationToken cancellationToken = default);

    /// <summary>
    /// status is a raw int; this signature places no limit on which codes may be passed.
    /// </summary>
    Task ChangeUserStatusAsync(
      string username,
      int status,
      CancellationToken cancellationToken = default
    );

    /// <summary>
    /// The period bounds are strings rather than DateTime values, so the caller must format start
    /// and end in the form the implementation expects.
    /// </summary>
    Task RequestBillingAsync(
      string username,
      string email,
      string start,
      string end,
      CancellationToken cancellationToken = default
    );

    /// <summary>
    /// Traffic and minutes balances each get their own method, and both take a plain int value.
    /// </summary>
    Task ChangeResourceBalanceTrafficAsync(string username, int value, CancellationToken cancellationToken = default);

    Task ChangeResourceBalanceMinutesAsync(string username, int value, CancellationToken cancellationToken = default);

    /// <summary>
    /// listCriteria maps int keys to int values, so each key appears at most once per call; the
    /// result is a list of ActionResult, not one outcome.
    /// </summary>
    Task<List<ActionResult>> ChangeCriteriaAsync(
      string username,
      Dictionary<int, int> listCriteria,
      CancellationToken cancellationToken = default
    );

    Task<ContentList<PromoteButton>> GetPromoteButtonsAsync(
      string username,
      CancellationToken cancellationToken = default
    );

    /// <summary>
    /// Takes the same parameters as GetProfileAsync but returns ProfilesData, which groups account
    /// profiles, account items, a balance and a list of subscriber infos.
    /// </summary>
    Task<ProfilesData> GetProfilesAsync(
      string username,
      bool includeMetadata = false,
      bool includeContent = false,
      bool includeChildContent = false,
      string infoContent = null,
      CancellationToken cancellationToken = default
    );

    /// <summary>
    /// Like RequestBillingAsync, this method takes its date as a string.
    /// </summary>
    Task<DetailsBillData> GetDetailBillDataAsync(
      string username,
      string date,
      CancellationToken cancellationToken = default
    );
  }
}
