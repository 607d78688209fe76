/*
 * Declares the async callback signature that receives a case file change notification.
 */
namespace Fenrerix.Client.Services;

public delegate Task CaseFileChangeHandler(CaseFileChangeNotification notification);
