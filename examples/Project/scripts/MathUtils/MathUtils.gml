/// @description Adds two numbers.
/// @param {Real} _a The first number
/// @param {Real} _b The second number
/// @returns {Real}
function addNumbers(_a, _b)
{
    var _sum = _a + _b;
    return _sum;
}
