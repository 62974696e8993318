/*
 * Kinds of change a SyncTransaction records; Install is 0, the default value.
 */
namespace Dratavo.ClientService.Models {
	public enum SyncTransactionType {
		Install,
		Delete,
		Update,
	}
}
