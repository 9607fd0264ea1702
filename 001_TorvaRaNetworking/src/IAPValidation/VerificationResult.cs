/*
 * Outcomes of in-app purchase verification, numbered by order, so FailureSandbox is 4.
 */
namespace TorvaRa.Networking.IAPValidation
{
	public enum VerificationResult
	{
		SuccessProduction,
		SuccessSandbox,
		Failure,
		Unknown,
		FailureSandbox,
		IncorrectProject,
		AlreadyValidated
	}
}
