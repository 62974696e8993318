/*
 * Mediator contract with a SafeSend for API requests beside a plain Send.
 */
using Dratavo.Plugin.API.Requests;
using MediatR;
using System.Threading.Tasks;

internal interface ISafeMediator
{
    Task SafeSend(ApiRequestBase request);
    Task Send(IRequest request);
}
