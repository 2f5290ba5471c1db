#macro MAX_HP 100
enum E { a, b }
function count_up(n)
{
    var total = n + 1;
    return total;
}
function other_fn()
{
    var total = 5;
    return total * MAX_HP;
}
